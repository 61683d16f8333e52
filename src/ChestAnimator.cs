/*
 * Runs the chest reward sequence. ShowChest spawns the chest prefab matching the type, hides the
 * active canvas children and shows the rewards popup. ShowRewards fills that popup.
 * OnRewardsCollected fades the chest, restores the hidden windows and raises OnRewardsClaimed.
 * ShowChest must run first, because the other two use the fields it sets.
 */
using System;
using System.Collections.Generic;
using LordaraLib.UI;
using LordaraLib.SharedLogic.Modules;
using UnityEngine;
using UnityDI;

public partial class ChestAnimator : MonoBehaviour
{
    /// <summary>
    /// It starts with an empty handler, so the Invoke in OnRewardsCollected works with no
    /// subscribers.
    /// </summary>
    public event Action OnRewardsClaimed = () => { };

    [SerializeField] private List<Chest> chests;

    [Inject] private Gui _gui;

    private Chest _chest;
    private ChestDef _chestDef;
    private List<ChestsRewardDef> _rewards;
    private RewardsPopupScreen _rewardsPopup;
    private readonly List<GameObject> windows = new List<GameObject>();

    public void ShowChest(ChestType chestType, ChestDef def, List<ChestsRewardDef> rewards)
    {
        // Takes the first prefab whose chestType matches; if none matches, _chest keeps its
        // previous value.
        for (int i = 0; i < chests.Count; i++)
        {
            if (chests[i].chestType == chestType)
            {
                _chest = Instantiate(chests[i]);
                break;
            }
        }
        _rewards = rewards;
        _chestDef = def;
        windows.Clear();
        for (int j = 0; j < _gui.Canvas.transform.childCount; j++)
        {
            Transform child = _gui.Canvas.transform.GetChild(j);
            // Only active children are touched. Those with a PopUpBackgroundAnim are hidden
            // through it and not recorded, so they are not re-shown later; the others are
            // deactivated and kept in windows.
            if (child.gameObject.activeSelf)
            {
                var anim = child.GetComponent<PopUpBackgroundAnim>();
                if (anim != null)
                {
                    anim.SetActive(false);
                }
                else
                {
                    child.gameObject.SetActive(false);
                    windows.Add(child.gameObject);
                }   
            }
        }
        _rewardsPopup = _gui.Show<RewardsPopupScreen>(GuiScreenType.Popup, false);
    }

    public void ShowRewards()
    {
        _rewardsPopup.ShowRewards(_chestDef, _rewards);
    }

    public void OnRewardsCollected()
    {
        // Raises the chest camera depth from 0.5 to 3 so it draws over lower-depth cameras during
        // the fade.
        _chest.camera.depth = 3;
        _chest.Fade();
        
        for (int i = 0; i < windows.Count; i++)
        {
            windows[i].SetActive(true);
        }
        OnRewardsClaimed.Invoke();
    }
}
