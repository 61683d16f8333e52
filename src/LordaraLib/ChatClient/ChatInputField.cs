using UnityEngine;
using UnityEngine.UI;

namespace LordaraLib.ChatClient
{
    // The chat's input field, with the on-screen keyboard open for it; a device without one (this one) leaves it null.
    public class ChatInputField : InputField
    {
        public TouchScreenKeyboard Keyboard { get; set; }
    }
}
