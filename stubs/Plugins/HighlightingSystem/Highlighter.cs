// Stand-in for the HighlightingSystem plug-in's Highlighter (nothing is drawn here, so its calls do nothing).
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        public void ConstantOnImmediate() { }
        public void ConstantOffImmediate() { }
        public void ReinitMaterials(bool force) { }
    }
}
