/*
 * Holds a token pack's UI references; OnValidate fills button from the Button that
 * RequireComponent places on the same object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class TokenPackItem : MonoBehaviour
{
	public Button button;
	public Image icon;
	public Image blur;
	public TMP_Text packAmountText;
	public TMP_Text packFreeAmountText;
	public TMP_Text priceText;

	private void OnValidate()
	{
		button = GetComponent<Button>();
	}
}
