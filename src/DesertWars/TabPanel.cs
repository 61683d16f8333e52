/*
 * Keeps one tab visible at a time: ShowTab hides every tab, shows the chosen one and updates the
 * generated controls with its index. SetupActions replaces the action map before CreateControls
 * rebuilds from it.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace DesertWars
{
	public partial class TabPanel : MenuScreenBase
	{
		public List<TabElement> tabs = new List<TabElement>();

		public void HideAll()
		{
			for(int i=0;i<tabs.Count;++i)
			{
				tabs[i].Hide();
				tabs[i].StopAnimations();
			}
		}

		protected void ShowTab(TabElement tab)
		{
			HideAll();
			tab.Show();
			UpdateControls(tabs.IndexOf(tab));
		}

		public void ShowTab(int tabIndex)
		{
			HideAll();
			ShowTab(tabs[tabIndex]);
			UpdateControls(tabIndex);
		}

		public void SetupActions(Dictionary<string, UnityAction> actions)
		{
			_actions = actions;
			CreateControls();
		}
	}
}
