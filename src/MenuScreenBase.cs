/*
 * Base for menu screens that build one MenuButton per entry of _actions, a map from localization
 * key to click action, and highlight the selected tab. Subclasses must fill _actions before
 * calling CreateControls. A tab index in UpdateControls matches the dictionary's enumeration
 * order.
 */
using System.Collections.Generic;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;

public abstract partial class MenuScreenBase : MonoBehaviour
{
    [Inject] protected Gui _gui;
    [SerializeField] protected MenuButton _menuButton;
    [SerializeField] protected GameObject _controlsPanel;
    [SerializeField] protected Transform _controlsPanelTransform;
    protected List<MenuButton> _buttons = new List<MenuButton>();
    protected Dictionary<string, UnityEngine.Events.UnityAction> _actions;

    protected void CreateControls()
    {
        // Returns early once buttons exist, so repeated calls never duplicate them.
        if (_buttons != null && _buttons.Count > 0) return;

        _buttons = new List<MenuButton>(_actions.Count);
        foreach (KeyValuePair<string, UnityEngine.Events.UnityAction> pair in _actions)
        {
            // Uses the panel GameObject when one is assigned and the plain transform otherwise.
            MenuButton menuButton = Instantiate(_menuButton, _controlsPanel != null ? _controlsPanel.transform : _controlsPanelTransform, false);

            if (pair.Value != null)
            {
                menuButton.OnClickEvent = pair.Value;
            }
            else
            {
                // An entry with a null action becomes a disabled button.
                menuButton.Disable();
            }

            menuButton.Name = pair.Key;
            menuButton.ShowFreeIndicator(false);
            menuButton.ShowNotification(false);
            menuButton.ShowUpgradeIndicator(false);
            _buttons.Add(menuButton);
        }
    }

    protected void UpdateControls(int selectedTab)
    {
        for (int i = 0; i < _buttons.Count; i++)
        {
            // Disabled buttons keep their state and are never marked Active.
            if (_buttons[i].IsDisabled) continue;

            _buttons[i].State = i != selectedTab ? ButtonState.Normal : ButtonState.Active;
        }
    }
}
