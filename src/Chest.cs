/*
 * A chest that disables the stack's top camera while it exists, opens with a cross-fade on the
 * first mouse click after it is shown, and on Fade plays its fade animation and re-enables that
 * camera.
 */
using LordaraLib.UI;
using UnityDI;
using UnityEngine;

public partial class Chest : MonoBehaviour
{
    public ChestType chestType;
    public Camera camera;

    [Inject] private Gui _gui;
    [Inject] private ChestAnimator _chestAnimator;

    private Animator _animator;
    private Camera mainCamera;
    private bool isShown;
    private bool isOpen;

    private void Awake()
    {
        // Fills the [Inject] fields _gui and _chestAnimator, which stay null until this runs.
        ContainerHolder.Container.BuildUp(this);

        _animator = GetComponent<Animator>();
        camera.depth = 0.5f;
        mainCamera = Object.FindObjectOfType<CameraStack>().TopCamera;
        mainCamera.enabled = false;
    }

    private void OnShowChest()
    {
        isShown = true;
    }

    private void OnShowRewards()
    {
        camera.depth = 0.5f;
        _chestAnimator.ShowRewards();
    }

    private void Update()
    {
        // isOpen makes the open cross-fade fire only once, and only after OnShowChest has set
        // isShown.
        if (isShown && !isOpen && Input.GetMouseButtonDown(0))
        {
            _animator.CrossFade("open", 0.25f);
            isOpen = true;
            _gui.Get<RewardsPopupScreen>().tapToOpen.enabled = false;
        }
    }

    public void Fade()
    {
        _animator.Play("fade");
        mainCamera.enabled = true;
    }

    private void Faded()
    {
        Destroy(gameObject);
    }
}
