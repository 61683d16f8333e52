// Stand-in for Unity's Animator: it keeps the state it was told to play, its speed and its parameters; no controller
// asset is loaded, so nothing moves and no clip event fires by itself: every state has no clip, so it lasts no time and is
// at its end (normalizedTime 1) as soon as it plays, as a legacy clip that no asset defines (length 0) ends at once.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        string _state;

        public float speed { get; set; } = 1;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => _state = stateName;
        public void CrossFade(string stateName, float normalizedTransitionDuration) => _state = stateName;
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(_state);
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;

        public AnimatorStateInfo(string name) => _name = name;

        public bool IsName(string name) => _name == name;
        public float normalizedTime => 1f;
    }
}
