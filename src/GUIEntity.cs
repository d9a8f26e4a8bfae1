/*
 * Base class for screens driven by GUISystem: its lifecycle hooks do nothing until a subclass
 * overrides them, and the two nested interfaces carry no members and serve only as markers that
 * GUISystem tests for.
 */
namespace CS {
    public class GUIEntity {

        public GUIEntity() {
        }

        public virtual void Initialise() {
        }

        public virtual void Destroy() {
        }

        public virtual void Update(float deltaTime) {
        }

        public virtual void LateUpdate(float deltaTime) {
        }

        public virtual void FixedUpdate(float deltaTime) {
        }

        ////////////////////////////////////////////////////////////////////////
        //
        // 功能接口
        //
        public interface IPopup {
        }

        public interface IModal {
        }
    }
}
