using UnityEngine;

namespace DesertWars
{
    // The battle crate's info popup, shown from the main menu's info button and when the crate cannot be rolled yet.
    public class BattleCratePopup : MonoBehaviour
    {
    }
}
