// The look of a menu button: SimpleButton and MenuButton show one of these.
public enum ButtonState
{
    Normal,
    Active,
    Pressed,
    Disabled
}
