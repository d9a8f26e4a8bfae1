/*
 * Forwards each OnStep message on this GameObject to the assigned UnitVisual's HandleStep,
 * ignoring it when unassigned.
 */
using UnityEngine;

namespace CS
{
    public class UnitStepHandler : MonoBehaviour
    {
        public UnitVisual unit;

        public UnitStepHandler()
        {
        }

        private void OnStep()
        {
            if (unit != null)
            {
                unit.HandleStep();
            }
        }
    }
}
