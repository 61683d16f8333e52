/*
 * Shows a looping countdown in this GameObject's Text, decrementing _timeLeft each second and
 * drawing it after a "3:" prefix.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class FakeTimer : MonoBehaviour {
    [SerializeField] private int _timeLeft = 60;
    private Text _text;

    private void OnEnable()
    {
        _text = GetComponent<Text>();
        _text.text = "3:" + _timeLeft;
        StartCoroutine(Countdown());
    }

    private IEnumerator Countdown()
    {
        while (_timeLeft > 0)
        {
            yield return new WaitForSeconds(1);
            _timeLeft--;
            _text.text = "3:" + _timeLeft;
        }

        // Resets to 60 whatever the serialized start was, and a fresh coroutine takes over the
        // loop.
        _timeLeft = 60;
        StartCoroutine(Countdown());
    }
}
