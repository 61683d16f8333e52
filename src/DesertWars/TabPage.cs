/*
 * Obsolete, empty base for tab pages with an overridable refresh hook.
 */
using UnityEngine;

namespace DesertWars
{
	[System.Obsolete]
	public class TabPage : MonoBehaviour
	{
		protected virtual void UpdatePage() { }
	}
}
