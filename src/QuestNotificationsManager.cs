/*
 * Turns quest-completion increments from the quest module into QuestCompleted notifications that
 * skip screen validation, once the player has viewed career goals. It subscribes in Awake after
 * injection and unsubscribes in OnDestroy.
 */
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;

public partial class QuestNotificationsManager : MonoBehaviour
{
    [Inject] private LordaraLib.SharedLogicClient.DesertWarsQuestsModule _questModule;
    [Inject] private DesertWars.DefinitionsContainer _definitions;
    [Inject] private LordaraLib.SharedLogicClient.TutorialModule _tutorialModule;
    [Inject] private DesertWars.DesertWarsNotificationsManager _notificationsManager;

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
        _questModule.OnQuestCompletedIncrement.Subscribe(Show);
    }

    /// <summary>
    /// The completed amount is ignored. The quest id is looked up in the definitions, and the
    /// lookup throws if the id is missing.
    /// </summary>
    private void Show(string questId, float completed)
    {
        Show(_definitions.Defs.QuestDefDict[questId]);
    }

    private void OnDestroy()
    {
        _questModule.OnQuestCompletedIncrement.Unsubscribe(Show);
    }

    public void Show(QuestDef def)
    {
        // Before career goals are viewed, nothing is queued, so these completions never show
        // later.
        if (!_tutorialModule.LookedAtCareerGoals)
        {
            return;
        }

        _notificationsManager.AddNotification(new S.NotificationContainer
        {
            Type = NotificationType.QuestCompleted,
            ContentId = def.Id,
            SkipScreenValidation = true
        });
    }
}
