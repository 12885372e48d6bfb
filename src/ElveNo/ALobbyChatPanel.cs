using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Chat panel of online games; its text input is opened and closed by the UI.
    /// </summary>
    public class ALobbyChatPanel : MonoBehaviour
    {
        /// <summary>
        /// The object holding the chat text input.
        /// </summary>
        public GameObject ChatInput;

        protected bool ChatInputActive;

        /// <summary>
        /// Starts with the input closed.
        /// </summary>
        public void Setup()
        {
            ShowChatInput(false);
        }

        public void ShowChatInput(bool show)
        {
            ChatInputActive = show;
            if (ChatInput != null)
            {
                ChatInput.SetActive(show);
            }
        }

        public bool IsChatInputActive()
        {
            return ChatInputActive;
        }
    }
}
