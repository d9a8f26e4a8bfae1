/*
 * A MonoBehaviour that has no members except an empty constructor.
 */
using UnityEngine;

namespace CS
{
    public class EmptyBehaviour : MonoBehaviour
    {
        public EmptyBehaviour()
        {

        }
    }
}
