/*
 * Shows a star-rating popup. Opening it restores the star colors. A click fills the stars up to
 * the clicked one, then after a delay either opens the store page or shows the feedback screen.
 * Every exit path records a rating decision in shared logic and closes the popup.
 */
using System.Collections;

using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

public partial class RateGameScreen : MonoBehaviour
{
    // Seconds between the rating and the store or the feedback screen.
    private const float REDIRECT_DELAY = 1f;

    [Inject] private Gui _gui;
    [SerializeField] private Button[] _stars;
    [SerializeField] private int _specialButtonIndex;
    [SerializeField] private Color _specialColor;
    [SerializeField] private Color _ratedColor;
    private Color[] _originalColors;

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);

        // The original colors are captured once, so OnEnable can restore them every time the popup
        // reopens after a click has recolored the stars.
        _originalColors = new Color[_stars.Length];
        for (int i = 0; i < _stars.Length; i++)
        {
            _originalColors[i] = _stars[i].targetGraphic.color; 
        }
    }

    private void OnEnable()
    {
        for (int i = 0; i < _stars.Length; i++)
        {
            // The star at _specialButtonIndex gets _specialColor instead of its original color.
            _stars[i].targetGraphic.color = i != _specialButtonIndex ? _originalColors[i] : _specialColor;
        }
    }

    public void Close()
    {
        // Close behaves the same as RateLater.
        SharedLogicCommand.RateGameModule.RateGameLater();

        _gui.Close(gameObject);
    }

    public void RateLater()
    {
        SharedLogicCommand.RateGameModule.RateGameLater();

        _gui.Close(gameObject);
    }

    public void NeverRate()
    {
        SharedLogicCommand.RateGameModule.NeverRateGame();

        _gui.Close(gameObject);
    }

    public void OnRatingStarClick(Button star)
    {
        // Stays at -1 if the button is not in _stars. Then every star turns gray and the feedback
        // path runs.
        int clickedStarIndex = -1;

        for (int i = 0; i < _stars.Length; i++)
        {
            if (_stars[i] == star)
            {
                clickedStarIndex = i;
                break;
            }
        }

        for (int i = 0; i < _stars.Length; i++)
        {
            _stars[i].targetGraphic.color = i <= clickedStarIndex ? _ratedColor : Color.gray;
        }

        // 4 - 5 stars - go to google play, otherwise ask for feedback
        if (clickedStarIndex >= 3)
        {
            // The index is zero-based, so 3 is the fourth star.
            StartCoroutine(RedirectToGooglePlay());
        }
        else
        {   
            StartCoroutine(ShowMessageBox());
        }
    }

    private IEnumerator RedirectToGooglePlay()
    {
        // The decision is recorded before the wait, so it holds even if the popup goes away during
        // the delay.
        SharedLogicCommand.RateGameModule.NeverRateGame();

        yield return new WaitForSeconds(REDIRECT_DELAY);

        Application.OpenURL("market://details?id=com.example.game");

        _gui.Close(gameObject);
    }

    private IEnumerator ShowMessageBox()
    {
        SharedLogicCommand.RateGameModule.NeverRateGame();

        yield return new WaitForSeconds(REDIRECT_DELAY);

        // The feedback screen opens before this popup closes.
        _gui.Show<SendFeedbackScreen>(GuiScreenType.Modal);
        _gui.Close(gameObject);
    }
}
