using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityDI;
using System.Collections;

namespace DesertWars
{
	public partial class SwitchCamerasWithAnim : MonoBehaviour
	{
		FixUIDisappear fixUIDisappear;

		// The garage camera is the one this sits on; it joins the menu's shared camera stack while shown.
		void Awake()
		{
			_camera = GetComponent<Camera>();
			_stack = CameraStack.Cameras;
		}

		/// <summary>
		/// Guards Show so a second call before Hide does not push the same camera onto the stack
		/// again.
		/// </summary>
		bool inGarage;
		float _animationDuration = 0.55f;
		Stack<Camera> _stack;
		protected Camera _camera;
		Camera _menuCamera;

		private Tweener _tweener;

		// Use this for initialization
		void Start()
		{
			ContainerHolder.Container.BuildUp(this);
			// The menu camera is found before the startup Hide, whose slide reads it.
			_menuCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
			// Hide runs at startup so the view begins outside the garage with the flag cleared.
			Hide();
			fixUIDisappear = FindObjectOfType<FixUIDisappear>();
		}

		void OnDestroy()
		{
			if (_tweener != null)
			{
				_tweener.Kill();
				_tweener = null;
			}
		}
		// Update is called once per frame
		void Update()
		{

			if (Input.GetKeyDown(KeyCode.F2))
			{
				TweenCamera(0f);
			}
			if (Input.GetKeyDown(KeyCode.F3))
			{
				TweenCamera(1f);
			}

		}

		public void Show()
		{
			if (inGarage)
				return;

			// A Hide cut short by this Show has not removed the camera yet, so it is not pushed twice.
			_stack.RemoveCamera(_camera);
			_stack.Push(_camera);

			if (_menuCamera == null)
			{
				_menuCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
			}

			_menuCamera.enabled = true;

			// Slides the menu camera's viewport left to x = -0.99, leaving a sliver on screen
			// while the garage camera, enabled at tween start, fills the view.
			TweenCamera(-0.99f).OnStart(() =>
			{
				_camera.enabled = true;
				if (fixUIDisappear)
				{
					fixUIDisappear.enabled = true;
				}
			}).OnComplete(() =>
			{
				// The menu camera is only switched off once the slide finishes, so the screen is
				// never left without a rendering camera mid-animation.
				_menuCamera.enabled = false;
				if (fixUIDisappear)
				{
					fixUIDisappear.enabled = false;
				}
			});

			inGarage = true;
		}

		public void Hide()
		{
			if (fixUIDisappear)
			{
				fixUIDisappear.enabled = true;
			}

			// Sliding back to x = 0 restores the full-screen menu view; the garage camera is
			// removed and disabled only after the slide ends.
			TweenCamera(0f).OnComplete(() =>
			{
				_stack.RemoveCamera(_camera);
				_camera.enabled = false;
				if (fixUIDisappear)
				{
					fixUIDisappear.enabled = false;
				}
			});

			inGarage = false;
		}

		/// <summary>
		/// Kills any running tween first so two tweens never fight over the menu camera's viewport
		/// x; callbacks of the killed tween do not run.
		/// </summary>
		private Tweener TweenCamera(float targetValue)
		{
			if (_tweener != null)
			{
				_tweener.Kill();
				_tweener = null;
			}

			_tweener = DOTween.To(
				() => _menuCamera.rect.x,
				(x) => _menuCamera.rect = new Rect(x, _menuCamera.rect.y, _menuCamera.rect.width, _menuCamera.rect.height),
				targetValue,
				_animationDuration
			);

			return _tweener;
		}
	}
}
