/*
 * Fills a tab page's regular-quest list from the quest module and shows a timed message when a
 * reroll is refused. Error and reroll-failure events are subscribed from Awake to OnDestroy. List
 * and completion events are subscribed only while the page is enabled, and each of them triggers
 * Rebuild. Rebuild hands each quest state to its item, toggles the reroll counters and shows the
 * empty-list notice.
 */
using System;
using LordaraLib.SharedLogicClient;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class QuestPage : TabPage
    {
        [Inject] private DesertWarsQuestsModule _questModule;
        [Inject] private LocalizationData _localizationData;
        [Inject] private SharedTime _sharedTime;

        [SerializeField] private QuestPageItem[] _questItems;
        [SerializeField] private Behaviour _counters;
        [SerializeField] private GameObject _noQuestsAvailable;

        private string _questClass;

        public QuestPage()
        {
            // Quest class that Rebuild passes to the reroll check.
            _questClass = "Regular";
        }

        private void Awake()
        {
            // Injects the [Inject] fields before the subscriptions below use _questModule.
            ContainerHolder.Container.BuildUp(this);
            
            _questModule.OnQuestError.Subscribe(OnQuestError);
            _questModule.OnRerollFailed.Subscribe(OnRerollFailed);  
        }

        private void OnEnable()
        {
            _questModule.OnListChanged.Subscribe(Rebuild);
            _questModule.OnQuestCompleted.Subscribe(OnQuestCompleted);
            // Rebuilds at once so the page is current even if the list changed while it was
            // disabled.
            Rebuild();
        }
        
        private void OnDisable()
        {
            _questModule.OnListChanged.Unsubscribe(Rebuild);
            _questModule.OnQuestCompleted.Unsubscribe(OnQuestCompleted);
        }

        private void OnQuestCompleted(QuestDef q)
        {
            Rebuild();
        }

        private void OnDestroy()
        {
            _questModule.OnQuestError.Unsubscribe(OnQuestError);
            _questModule.OnRerollFailed.Unsubscribe(OnRerollFailed);          
        }

        private void OnQuestError(string s)
        {
            Debug.LogError(s);
        }

        private void OnRerollFailed(TimeSpan timeToNextReroll)
        {
            // Shows hours and minutes only, and TimeSpan.Hours leaves out whole days. Example: 1 h
            // 5 min gives 1:05, and 25 h 5 min also gives 1:05.
            var formattedSpan = $"{timeToNextReroll.Hours:D1}:{timeToNextReroll.Minutes:D2}";
            
            var errorDef = new GenericMessageBoxDef()
            {
                Caption = _localizationData.Get("Message"),
                Description = string.Format(_localizationData.Get("QuestRerollFailed"), formattedSpan),
                ButtonAAction = () => { },
                ButtonALabel = _localizationData.Get("OK")
            };

            GenericMessageBoxScreen.Show(errorDef);
        }

        protected override void UpdatePage()
        {
        }

        private void Rebuild()
        {
            var regularQuests = _questModule.GetRegularQuests();
            // Items are matched to quests by position, so _questItems needs at least as many
            // entries as there are regular quests. Items past that count keep their previous
            // content.
            for (var i = 0; i < regularQuests.Count; ++i)
            {
                var item = _questItems[i];
                item.Init(regularQuests[i]);
            }

            if (_counters != null)
            {
                // The counters are enabled only when the module reports that a quest of this class
                // can be rerolled at the current shared time.
                _counters.enabled = _questModule.HasQuestsToReroll(_sharedTime.Now, _questClass);
            }

            if (_noQuestsAvailable != null)
            {
                // The notice appears only when there are no regular quests at all.
                _noQuestsAvailable.SetActive(regularQuests.Count == 0);
            }
        }

        public bool AnyUnclaimedQuests()
        {
            return _questModule.AnyCompletedQuests;
        }
    }
}
