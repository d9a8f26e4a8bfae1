// Stand-in for UnityEngine.UI.InputField (engine not available here): text, focus and events, typed through TypeText.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Setting text cuts it to characterLimit (when above 0) and, if it changed, invokes onValueChanged. The field is
    /// focused by ActivateInputField or a press while active and interactable; the edit ends (focus lost, onEndEdit
    /// invoked with the text) when typing is done or the field is disabled.
    /// </summary>
    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string mText = "";
        private bool mFocused;
        private OnChangeEvent mOnValueChanged = new OnChangeEvent();
        private SubmitEvent mOnEndEdit = new SubmitEvent();

        public int characterLimit { get; set; }
        public bool isFocused { get { return mFocused; } }
        public OnChangeEvent onValueChanged { get { return mOnValueChanged; } set { mOnValueChanged = value; } }
        public SubmitEvent onEndEdit { get { return mOnEndEdit; } set { mOnEndEdit = value; } }

        public string text
        {
            get { return mText; }
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (value == mText) return;
                mText = value;
                onValueChanged.Invoke(mText);
            }
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) mFocused = true;
        }

        /// <summary>
        /// Stand-in only: a user types value into the field and presses Return: the field takes focus, its text
        /// becomes value cut to characterLimit (onValueChanged if changed), then the edit ends (onEndEdit). The game's
        /// onEndEdit handlers send only while Input reports Return held. False, doing nothing, if the field is
        /// inactive or not interactable.
        /// </summary>
        public bool TypeText(string value)
        {
            ActivateInputField();
            if (!mFocused) return false;
            text = value;
            EndEdit();
            return true;
        }

        public override void OnPointerDown(PointerEventData eventData) { ActivateInputField(); }

        protected override void OnDisable() { EndEdit(); }

        private void EndEdit()
        {
            if (!mFocused) return;
            mFocused = false;
            onEndEdit.Invoke(mText);
        }
    }
}
