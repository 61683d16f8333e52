/*
 * Shows or hides one tab's page by setting its CanvasGroup alpha and raycast blocking, while the
 * ITabPage found on that object in Awake and the optional _isActive marker follow along. Without a
 * CanvasGroup, Show and Hide do nothing.
 */
using LordaraLib.SharedLogic.Modules;
using UnityEngine;

namespace DesertWars
{
	public partial class TabElement : MonoBehaviour
	{
		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private GameObject _isActive;
		private ITabPage _page;

		public void Awake()
		{
			if(_canvasGroup!=null)
			{
				_page = _canvasGroup.gameObject.GetComponent<ITabPage>();
			}
			if(_isActive!=null)
			{
				_isActive.SetActiveFast(false);
			}
		}

		public void Show()
		{
			if(_canvasGroup==null)
			{
				return;
			}

			_canvasGroup.alpha = 1; 
			_canvasGroup.blocksRaycasts = true;
			_page?.SetActive(true);

			if(_isActive!=null)
			{
				_isActive.SetActiveFast(true);
			}
		}

		public void Hide()
		{
			if(_canvasGroup==null)
			{
				return;
			}

			_canvasGroup.alpha = 0;
			_canvasGroup.blocksRaycasts = false;
			_page?.SetActive(false);

			if (_isActive != null)
			{
				_isActive.SetActiveFast(false);
			}
		}

		public void StopAnimations()
		{
			_page?.StopAnimations();
		}
	}
}
