using LordaraLib.SharedLogic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class TokenPackItem : MonoBehaviour
{
	private void OnValidate()
	{
		// Runs in the editor on inspector changes, so the cached Button reference is set before
		// play; RequireComponent guarantees it exists.
		button = GetComponent<Button>();
	}
}
