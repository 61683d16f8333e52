/*
 * Injects dependencies, then hides its own game object when it wakes.
 */
using UnityDI;
using UnityEngine;

public class ReplayKitButton : MonoBehaviour
{
    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);

        gameObject.SetActive(false);
    }

    public void ToggleRecording()
    {
    }
}
