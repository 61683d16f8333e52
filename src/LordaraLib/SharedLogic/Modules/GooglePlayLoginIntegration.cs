using System;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's sign-in to Google Play Games (Game Center on iPhone). The sign-in service is not here: a login
    // attempt fails and leaves the player logged out; only a test logs the player in.
    public class GooglePlayLoginIntegration
    {
        public event Action OnStateChanged = () => { };

        public bool LoggedIn { get; internal set; }

        public void Login(bool interactive)
        {
            Debug.Log("GooglePlayLoginIntegration: the sign-in service is not here, the player stays logged out");
            OnStateChanged();
        }

        public void Logout()
        {
            LoggedIn = false;
        }
    }
}
