using System;

namespace LordaraLib.UI
{
    // What a MessageBoxScreen shows: a caption, a description and one button.
    public class MessageBoxDef
    {
        public string Caption;
        public string Description;
        public string ButtonALabel;
        public Action ButtonAAction;
    }
}
