/*
 * Estimates network time as the server time captured at the last sync plus the local time elapsed
 * since then. A sync happens on the first read, on joining a room, and in any FixedUpdate where
 * the estimate drifts more than 1 s from PhotonNetwork.time while connected. Leaving a room forces
 * a new sync on the next read.
 */
using System;
using UnityEngine;

public partial class NetworkTimer : MonoBehaviour
{
    private bool syncDone;
    private double syncTimestampServer;
    private float syncTimestampFixedTime;

    /// <summary>
    /// Elapsed time is measured from Time.fixedTime captured at the sync.
    /// </summary>
    private double timeFromLastSync => Time.time - syncTimestampFixedTime;

    public double time
    {
        get
        {
            if (!syncDone)
                SyncTimer();
            return syncTimestampServer + timeFromLastSync;
        }
    }

    #region PUNBehaviour

    private void OnJoinedRoom()
    {
        SyncTimer();
    }

    private void OnLeftRoom()
    {
        syncDone = false;
    }

    #endregion

    private void SyncTimer()
    {
        syncDone = true;
        if (!PhotonNetwork.connected)
            Debug.LogWarning("error while sync network time");
        syncTimestampServer = PhotonNetwork.time;
        syncTimestampFixedTime = Time.fixedTime;
    }

    private void FixedUpdate()
    {
        if (PhotonNetwork.connected && Math.Abs(time - PhotonNetwork.time) > 1)
            SyncTimer();
    }
}
