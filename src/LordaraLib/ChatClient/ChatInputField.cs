using UnityEngine;
using UnityEngine.UI;

namespace LordaraLib.ChatClient
{
    // SKELETON (P17 chat lane fills it)
    public class ChatInputField : InputField
    {
        public TouchScreenKeyboard Keyboard => null;
    }
}
