using UnityEngine;

namespace DesertWars
{
    // The tutorial's hint on a control: an arrow on one side of it, for one step of the tutorial. CurrentStep is the
    // step the player is at.
    public class Tutorial : MonoBehaviour
    {
        public enum ArrowSide
        {
            Top
        }

        [SerializeField] private TutorialStep _step;
        [SerializeField] private ArrowSide _arrowSide;

        public static TutorialStep CurrentStep { get; set; }

        public void Setup(TutorialStep step, ArrowSide arrowSide)
        {
            _step = step;
            _arrowSide = arrowSide;
        }
    }
}
