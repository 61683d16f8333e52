/*
 * Provides two debug hotkeys: one reloads the scene at build index 0, and the other toggles slow
 * motion at slowTime. Time.timeScale is rewritten every frame, so changes made to it elsewhere are
 * overridden.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVP
{
	public partial class SceneTools : MonoBehaviour
	{
		[SerializeField] private KeyCode hotkeyReset = KeyCode.R;
		[SerializeField] private KeyCode hotkeyTime = KeyCode.T;
		[SerializeField] private float slowTime = 0.3f;
		private bool slowTimeMode;

		void Update()
		{
			if(Input.GetKeyDown(hotkeyReset))
			{
				SceneManager.LoadScene(0);
			}

			if(Input.GetKeyDown(hotkeyTime))
			{
				slowTimeMode = !slowTimeMode;
			}
	
			Time.timeScale = slowTimeMode ? slowTime : 1.0f;
		}
	}
}
