/*
 * Holds the game's open GUI entities in a single list and forwards the per-frame calls to each of
 * them. Initialise must run first: it keeps the scene's EventSystem and Canvas alive across scene
 * loads, records the canvas as the GUI root and registers six tooltip types with TooltipManager.
 * Entities are created and initialised through AddEntity and destroyed through the RemoveEntity
 * overloads, and EntityAdded or EntityRemoved is raised after each change. The Get, Open, Toggle
 * and type-based Remove calls match by type, so a subclass also matches its base type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CS {
    public class GUISystem {
        private static readonly GUISystem instance = new GUISystem();

        public delegate void EntityAddedHandler(GUIEntity entity);
        public delegate void EntityRemovedHandler(GUIEntity entity);

        public event EntityAddedHandler EntityAdded;
        public event EntityRemovedHandler EntityRemoved;

        protected List<GUIEntity> mEntityList = new List<GUIEntity>();

        protected Canvas mRoot = null;

        private GUISystem() { }

        public static GUISystem Instance {
            get {
                return instance;
            }
        }

        public void Initialise() {
            // GameObject.Find returns null when no active object has that name, so both objects
            // must be present when this runs or the GetComponent call below fails.
            GameObject eventSystem = GameObject.Find("EventSystem");
            Object.DontDestroyOnLoad(eventSystem);

            GameObject canvas = GameObject.Find("Canvas");
            Object.DontDestroyOnLoad(canvas);
            mRoot = canvas.GetComponent<Canvas>();

            TooltipManager.Instance.RegisterTooltip<TextTooltip>();
            TooltipManager.Instance.RegisterTooltip<StandardTooltip>();
            TooltipManager.Instance.RegisterTooltip<ItemTooltip>();
            TooltipManager.Instance.RegisterTooltip<SkinCompareTooltip>();
            TooltipManager.Instance.RegisterTooltip<QQGroupTooltip>();
            TooltipManager.Instance.RegisterTooltip<SkinSetTooltip>();
        }

        public void Shutdown() {
        }

        public void Update(float deltaTime) {
            // A snapshot is iterated so an entity may add or remove entities from inside its
            // Update; one removed during the pass is still updated this frame, and one added waits
            // until the next frame.
            List<GUIEntity> list = new List<GUIEntity>(mEntityList);
            for (int i = 0; i < list.Count; ++ i) {
                GUIEntity e = list[i];
                e.Update(deltaTime);
            }
        }

        public void LateUpdate(float deltaTime) {
            List<GUIEntity> list = new List<GUIEntity>(mEntityList);
            foreach (GUIEntity entity in list) {
                entity.LateUpdate(deltaTime);
            }
        }

        public void FixedUpdate(float deltaTime) {
            List<GUIEntity> list = new List<GUIEntity>(mEntityList);
            foreach (GUIEntity entity in list) {
                entity.FixedUpdate(deltaTime);
            }
        }

        public Canvas GetGUIRoot() {
            return mRoot;
        }

        public T AddEntity<T>() where T : GUIEntity, new() {
            T entity = new T();
            // The entity is listed before Initialise runs, so code inside Initialise can already
            // find it through GetEntity.
            mEntityList.Add(entity);
            entity.Initialise();
            FireEntityAdded(entity);

            return entity;
        }

        public void RemoveEntity<T>() where T : GUIEntity {
            bool again = true;
            while (again) {
                again = false;
                // The scan runs from the end and restarts after every removal because Destroy or
                // an EntityRemoved handler may change the list; all entities of type T are
                // removed, newest first.
                for (int i = mEntityList.Count - 1; i >= 0; --i) {
                    if (mEntityList[i] is T) {
                        T entity = mEntityList[i] as T;
                        mEntityList.RemoveAt(i);
                        entity.Destroy();
                        FireEntityRemoved(entity);
                        again = true;
                        break;
                    }
                }
            }
        }

        public void RemoveEntity(GUIEntity entity) {
            if (entity != null) {
                // Destroy runs while the entity is still listed, unlike the type-based overload,
                // which unlists it first.
                entity.Destroy();
                mEntityList.Remove(entity);
                FireEntityRemoved(entity);
            }
        }

        /// <summary>
        /// Returns the oldest listed match, or null when none matches.
        /// </summary>
        public T GetEntity<T>() where T : GUIEntity {
            for (int i = 0; i < mEntityList.Count; i ++) {
                GUIEntity entity = mEntityList[i];
                if (entity is T) {
                    return (T)entity;
                }
            }

            return null;
        }

        public T OpenEntity<T>() where T : GUIEntity, new() {
            T entity = GetEntity<T>();
            if (entity == null) {
                entity = AddEntity<T>();
            }

            return entity;
        }

        /// <summary>
        /// Returns null when it closed an existing entity, and the new entity when it opened one.
        /// </summary>
        public T ToggleEntity<T>() where T : GUIEntity, new() {
            T entity = GetEntity<T>();
            if (entity != null) {
                RemoveEntity(entity);
                return null;
            } else {
                return AddEntity<T>();
            }
        }

        public T GetEntityNullNew<T>() where T : GUIEntity, new() {
            T entity = GetEntity<T>();
            if (entity != null) {
                return entity;
            } else {
                return AddEntity<T>();
            }
        }

        public bool HasPopupEntity() {
            bool being = false;
            foreach (GUIEntity entity in mEntityList) {
                if (entity is GUIEntity.IPopup) {
                    being = true;
                    break;
                }
            }

            return being;
        }

        public bool HasModalEntity() {
            bool being = false;
            foreach (GUIEntity entity in mEntityList) {
                if (entity is GUIEntity.IModal) {
                    being = true;
                    break;
                }
            }

            return being;
        }

        protected void FireEntityAdded(GUIEntity entity) {
            if (EntityAdded != null) {
                EntityAdded(entity);
            }
        }

        protected void FireEntityRemoved(GUIEntity entity) {
            if (EntityRemoved != null) {
                EntityRemoved(entity);
            }
        }
    }
}
