/*
 * Turns the chest drop definitions into readable odds and shows them in a message box. Each chest
 * tag's table is built from the definitions on every property read; nothing is cached.
 * GetChestDescById accepts five known tags and returns an empty string for any other.
 * FormatChestStats writes one line per reward, in ordinal order of reward ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;

public partial class LootboxProbability : MonoBehaviour
{
	[Inject] private LocalizationData _localization;
	[Inject] private Definitions _definitions;

	/// <summary>
	/// Each read rebuilds the table by calling DropTable.
	/// </summary>
	private SortedDictionary<string, float> common => DropTable("chest_free");
	private SortedDictionary<string, float> rare => DropTable("chest_golden");
	private SortedDictionary<string, float> epic => DropTable("chest_mega");
	private SortedDictionary<string, float> legendary => DropTable("chest_supreme");
	private SortedDictionary<string, float> battleCrate => DropTable("battle_crate");
	private IDictionary<string, ChestsRewardDef> _chestsRewardDefs => _definitions.ChestsRewardDefDict;

	// The chest's drop table in the definitions: reward id → chance in percent, in ordinal order of the ids.
	private SortedDictionary<string, float> DropTable(string chestTag)
	{
		// ToDictionary throws if one chest lists the same reward id twice.
		return new SortedDictionary<string, float>(_definitions.ChestDropDefs.Where(drop => drop.ChestTag == chestTag)
			.ToDictionary(drop => drop.RewardId, drop => drop.Chance), StringComparer.Ordinal);
	}

	private void Awake()
	{
		ContainerHolder.Container.BuildUp(this);
	}

	public void ShowInfo(string chestTag, string chestName)
	{
		var chestDesc = GetChestDescById(chestTag);
		chestName = _localization.Get(chestName);
		GenericMessageBoxDef msgBox = new GenericMessageBoxDef()
		{
			Caption = chestName,
			Description = chestDesc,
			ButtonAAction = () => { },
			ButtonALabel = _localization.Get("OK")
		};
		GenericMessageBoxScreen.Show(msgBox);
	}

	public string GetChestDescById(string id)
	{
		// Any tag outside these five returns an empty description.
		switch (id)
		{
			case "chest_free":
				return FormatChestStats(common);
			case "chest_golden":
				return FormatChestStats(rare);
			case "chest_mega":
				return FormatChestStats(epic);
			case "chest_supreme":
				return FormatChestStats(legendary);
			case "battle_crate":
				return FormatChestStats(battleCrate);
		}

		return string.Empty;
	}

	public string FormatChestStats(SortedDictionary<string, float> chestStats)
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (string item_id in chestStats.Keys)
		{
			// The indexer throws if a drop's reward id has no entry in ChestsRewardDefDict.
			var chestsRewardDef = _chestsRewardDefs[item_id];
			string item_name = chestsRewardDef.ItemId;
			if (string.IsNullOrEmpty(item_name))
			{
				// An empty item id falls back to the "bank_inapp" localization key.
				item_name = "bank_inapp";
			}
			int amount = chestsRewardDef.Amount;
			float chance = chestStats[item_id];
			string title = _localization.Get(item_name);
			// For title "Gold", amount 50 and chance 12.5 this appends "Gold x50: 12.5%" and a
			// newline; the number uses the current culture's decimal separator.
			stringBuilder.AppendFormat("{0} x{1}: {2}%\n", title, amount, chance);
		}
		return stringBuilder.ToString();
	}
}
