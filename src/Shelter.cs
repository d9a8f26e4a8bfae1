/*
 * Turns a marker into a shelter area by disabling the marker, moving its object to the shelter
 * layer and collecting every collider beneath it, including inactive ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS {
    public class Shelter {
        protected HashSet<Collider> mColliders = new HashSet<Collider>();

        public Shelter(ShelterMarker marker) {
            marker.enabled = false;
            Utility.SetGameObjectLayer(marker.gameObject, LayerMask.NameToLayer(CollideLayer.CL_SHELTER));
            var colliders = marker.gameObject.GetComponentsInChildren<Collider>(true);
            mColliders.UnionWith(colliders);
        }

        public bool Contains(Collider c) {
            return mColliders.Contains(c);
        }

        /// <summary>
        /// Empty hooks for subclasses; Room overrides both.
        /// </summary>
        public virtual void HandleEnter(Unit unit) {
        }

        public virtual void HandleLeave(Unit unit) {
        }
    }
}
