// Stand-in for Unity Standard Assets' AxisTouchButton as the studio changed it: each button publishes whether it is held, by its object's name.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityStandardAssets.CrossPlatformInput
{
    public class AxisTouchButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public static IDictionary<string, bool> ButtonStates = new Dictionary<string, bool>();

        // A shown button is not held yet.
        private void OnEnable() => ButtonStates[name] = false;

        public void OnPointerDown(PointerEventData data) => ButtonStates[name] = true;

        public void OnPointerUp(PointerEventData data) => ButtonStates[name] = false;
    }
}
