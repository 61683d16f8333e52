using System;
using UnityEngine;

// How a chest slot draws a chest of one rarity.
[Serializable]
public class ChestInfo
{
    public Sprite Icon;
}
