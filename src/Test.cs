namespace CS
{
    using UnityEngine;

    public class Test : MonoBehaviour
    {
        /// <summary>
        /// Ten values exposed to the Unity inspector as a public field.
        /// </summary>
        public float[] param = new float[10];

        // Use this for initialization
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
           

        }
    }
}
