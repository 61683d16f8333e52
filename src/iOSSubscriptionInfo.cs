/*
 * Shows the subscription info only on iPhone and in the editor, and sets the content's left offset
 * to the matching serialized value. The offset is applied even when the object is deactivated. The
 * two click handlers open the terms-of-use and privacy-policy pages.
 */
using UnityEngine;

public partial class iOSSubscriptionInfo : MonoBehaviour
{
    [SerializeField] private RectTransform _content;
    [SerializeField] private float offsetIos;
    [SerializeField] private float offsetNormal;

	void Start () {
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.isEditor)
        {
            gameObject.SetActive(true);
            _content.offsetMin = new Vector2(offsetIos, _content.offsetMin.y);
        }
        else
        {
            gameObject.SetActive(false);
            _content.offsetMin = new Vector2(offsetNormal, _content.offsetMin.y);
        }
	}

    public void ToUClick() {
        Application.OpenURL("http://studio.example/terms-of-use/#Subscription");
    }

    public void PPClick() {
        Application.OpenURL("http://studio.example/privacy-policy/");
    }
}
