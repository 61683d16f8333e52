/*
 * Shows a short quest progress toast. Show fills in the message and the counter, fades the canvas
 * group in over _time seconds and starts Hide, which waits two seconds, fades out and closes the
 * popup through the Gui. _seq holds the running tween, so each new fade kills the previous one
 * first.
 */
using DG.Tweening;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

public partial class QuestPopup : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private TextMeshProUGUI _message;
    [SerializeField] private TextMeshProUGUI _count;
    [SerializeField] private Image[] _frames;
    [SerializeField] private Color _inProgressColor;
    [SerializeField] private Color _completeColor;
    [SerializeField] private float _time;

    private Sequence _seq;

    #region Injections
    [Inject]
    private LocalizationData _localizationData;
    [Inject]
    private LordaraLib.SharedLogicClient.DesertWarsQuestsModule _questModule;
    [Inject]
    private LordaraLib.UI.Gui _gui;
    #endregion

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);

        _canvasGroup.alpha = 0;
    }

    public void Show(QuestDef def)
    {
        // A missing state is logged, and the popup closes at once without animating.
        S.QuestState state = _questModule.GetQuestStateCopy(def.Id);

        if(state == null)
        {
            Debug.LogError( "quest state is null " + def.Id);
            _gui.Close(gameObject);
            return;
        }

        // Stops any running fade so two tweens do not drive alpha at the same time; Kill(false)
        // leaves alpha wherever it stopped.
        TryKill();

        _seq = DOTween.Sequence();

        _canvasGroup.alpha = 0;

        StringCache.builder.Length = 0;
        
        // Reaching or passing the goal adds the completed label; the quest name follows in either
        // case.
        if (state.Completed >= def.Amount)
        {
            StringCache.builder.Append(_localizationData.Get("QuestCompleted"));
        }
        
        StringCache.builder.Append(" \"<color=#00F46DFF>");
        QuestScreen.GetLocalizedQuestName(def, state, _localizationData, StringCache.builder);
        StringCache.builder.Append("</color>\"");
        
        _message.SetText(StringCache.builder);

        StringCache.builder.Length = 0;
        
        _count.SetText(StringCache.builder.ConcatFormat("{0}/{1}", state.Completed, def.Amount));

        // The counter and the frames follow one rule: below the goal, for example 3/5, they use
        // the in-progress color; otherwise they use the complete color.
        _count.color = state.Completed < def.Amount ? _inProgressColor : _completeColor;

        for (int i = 0; i < _frames.Length; i++)
        {
            _frames[i].color = state.Completed < def.Amount ? _inProgressColor : _completeColor;
        }

        _seq.Append(DOTween.To(() => _canvasGroup.alpha, x => _canvasGroup.alpha = x, 1, _time));
        _seq.Play();

        // The hide timer of an earlier Show is stopped, so each Show stays its full 2 seconds.
        StopAllCoroutines();
        StartCoroutine(Hide());
    }

    private System.Collections.IEnumerator Hide()
    {
        yield return new WaitForSeconds(2);

        // Kills the fade-in if it is still running after the wait.
        TryKill();

        _seq = DOTween.Sequence();
        _seq.Append(DOTween.To(() => _canvasGroup.alpha, x => _canvasGroup.alpha = x, 0, _time).OnComplete(() =>
        {
            _gui.Close(gameObject);
        }));
        _seq.Play();
    }

    private void TryKill()
    {
        if(_seq != null)
        {
            _seq.Kill(false);
        }
    }
}
