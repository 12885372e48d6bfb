using System.Collections.Generic;
using TMPro;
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

        /// <summary>
        /// The text showing the chat lines, newest last.
        /// </summary>
        public TMP_Text ChatText;

        /// <summary>
        /// Lines kept on screen.
        /// </summary>
        public int MaxLines = 8;

        protected bool ChatInputActive;
        protected List<string> Lines = new List<string>();

        /// <summary>
        /// Shows a chat line of the online game.
        /// </summary>
        public void AddChatLine(string line)
        {
            Lines.Add(line);
            while (Lines.Count > MaxLines)
            {
                Lines.RemoveAt(0);
            }
            if (ChatText != null)
            {
                ChatText.text = string.Join("\n", Lines);
            }
        }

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
