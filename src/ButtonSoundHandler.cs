/*
 * Plays the button-click sound from the sound asset bundle whenever the Button on the same
 * GameObject is clicked, by adding a click listener once in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CS {
    [DisallowMultipleComponent]
    public class ButtonSoundHandler : MonoBehaviour {
        public ButtonSoundHandler() { }
        
        private void Awake() {
            var button = base.gameObject.GetComponent<Button>();
            button.onClick.AddListener(HandleClick);
        }

        protected void HandlePointerEnter(PointerEventData eventData) {
        }

        protected void HandleClick() {
            SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Button_Click"));
        }
    }
}
