/*
 * Spreads the target updates of all registered selectors over time, so each one runs about once
 * per TimePeriodToCheckAll. Every frame adds the elapsed time and hands out one UpdateTargets call
 * per _timeToStep, going round robin through the list and doing at most one full round per frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DesertWars
{
    public partial class TargetSelectionDispatcher:MonoBehaviour
    {
        [SerializeField] private float TimePeriodToCheckAll = 1f;

        private readonly List<TargetSelector> _selectors = new List<TargetSelector>();
        private float _timeToStep;
        private float _timeAccumulator;
        private int _index;

        public void AddTargetSelector(TargetSelector selector)
        {
            _selectors.Add(selector);
            // Gives one step per selector per period: 1 s and 4 selectors give a step every 0.25
            // s.
            _timeToStep = TimePeriodToCheckAll / _selectors.Count;
        }

        public void RemoveTargetSelector(TargetSelector selector)
        {
            _selectors.Remove(selector);

            if (_index>=_selectors.Count)
            {
                // Keeps the index inside the shorter list. An emptied list sets the index to -1
                // and makes the step infinite. The next Add recomputes the step, and Update's
                // guard skips index -1 once before it wraps to 0.
                _index = _selectors.Count - 1;
            }

            _timeToStep = TimePeriodToCheckAll / _selectors.Count;
        }

        private void Update()
        {
            int count = _selectors.Count;

            if (count<=0)
            {
                return;
            }

            _timeAccumulator += Time.deltaTime;

            int startIndex = _index;
            while (_timeAccumulator > _timeToStep)
            {
                _timeAccumulator -= _timeToStep;

                if (_index >= 0 && _index < _selectors.Count)
                {
                    _selectors[_index].UpdateTargets();
                }
                _index = (_index+1) % count;
                // Stopping on return to the start index caps the work at one round per frame.
                // Leftover time stays in the accumulator for later frames.
                if(_index == startIndex)
                {
                    break;
                }
            }
            
        }
    }
}
