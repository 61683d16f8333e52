using System;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // The dialog that asks the player to confirm deleting the account; its confirm button closes it and runs OnConfirm.
    public class DeleteDataConfirmationScreen : MonoBehaviour
    {
        [Inject] private Gui _gui;

        public Action OnConfirm;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
        }

        public void Confirm()
        {
            _gui.Hide(gameObject, false);
            OnConfirm();
        }
    }
}
