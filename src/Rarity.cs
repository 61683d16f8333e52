/*
 * Looks up serialized rarity entries by rarity number and paints images, legacy texts or
 * TextMeshPro texts with that entry's color.
 */
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public partial class Rarity : MonoBehaviour
{  
    [SerializeField] private LootboxContentDescription[] _rarityContainers;

    public LootboxContentDescription GetRarity(int index)
    {
        // Only the upper bound is checked here. A negative index fails on the array access itself.
        if (index >= _rarityContainers.Length)
        {
            throw new IndexOutOfRangeException($"No rarity container with index {index}");    
        }

        return _rarityContainers[index];
    }
    
    public void ColorElements(int rarity, params Image[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            // The rarity is looked up once per element, so an empty argument list never checks the
            // index.
            args[i].color = GetRarity(rarity).Color;
        }
    }
    
    public void ColorElements(int rarity, params Text[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            args[i].color = GetRarity(rarity).Color;
        }
    }
    
    public void ColorElements(int rarity, params TextMeshProUGUI[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            args[i].color = GetRarity(rarity).Color;
        }
    }
}
