// Stand-in for the HighlightingSystem plug-in's Highlighter (nothing is drawn here): keeps whether the constant highlight is on.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        private bool constantOn;
        private bool materialsReinitialised;

        public void ConstantOnImmediate()
        {
            constantOn = true;
        }

        public void ConstantOffImmediate()
        {
            constantOn = false;
        }

        public void ReinitMaterials(bool force)
        {
            materialsReinitialised = true;
        }
    }
}
