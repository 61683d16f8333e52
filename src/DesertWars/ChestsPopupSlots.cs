using UnityEngine;

namespace DesertWars
{
    // The chest slots shown in the garage's chest popup; the garage screen is handed them and reads nothing of them.
    public class ChestsPopupSlots : MonoBehaviour
    {
    }
}
