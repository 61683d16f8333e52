using System;

namespace LordaraLib.UI
{
    // What a GenericMessageBoxScreen shows: an icon sprite name, texts, up to two buttons and a tap-anywhere action.
    public class GenericMessageBoxDef
    {
        public string Icon;
        public string Caption;
        public string Description;
        public string ButtonALabel;
        public string ButtonBLabel;
        public Action ButtonAAction;
        public Action ButtonBAction;
        public Action TapAnywhereAction;
        // The box closes itself after any of its actions.
        public bool AutoHide = true;
    }
}
