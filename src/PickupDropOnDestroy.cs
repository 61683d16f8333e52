/*
 * Scatters the pickup items a car owns when that car dies, or when this component is destroyed
 * while connected. Start resolves the results collector and subscribes to the car's death event,
 * and OnDestroy unsubscribes from it. Only the master client moves the items, but every client
 * counts them and credits the local player when that player's view made the kill.
 */
using System.Collections.Generic;
using UnityEngine;
using DesertWars;
using UnityDI;

public partial class PickupDropOnDestroy : Photon.PunBehaviour
{
    public float DropOffset;
    [SerializeField] private CarScript _carScript;
    private BattleResultsCollector _battleResultsCollector;

    public PickupDropOnDestroy()
    {
        DropOffset = 0.5f;
    }

    void Start() {
        _battleResultsCollector = ContainerHolder.Container.Resolve<BattleResultsCollector>();
        // _carScript must be assigned in the inspector; Start dereferences it without a check.
        _carScript.damageable.OnDeath += DropPickups;
    }

    public void OnDestroy()
    {
        if (PhotonNetwork.connected)
            DropPickups(-1);
        _carScript.damageable.OnDeath -= DropPickups;
    }

    public List<PickupItem> OwnedPickupItems
    {
        get {
            var res = new List<PickupItem>();
            foreach (var i in PickupItem.DisabledPickupItems) {
                if (i == null)
                    continue;
                var ownerId = i.OwnerId;
                // A null owner means no scoreboard player lists the item, so unowned disabled
                // items are dropped too.
                if (ownerId == null || _carScript.UnitId == ownerId.Value)
                    res.Add(i);
            }

            return res;
        }
    }

    void DropPickups(int killerId)
    {
        if (GameModePicker.instance == null || GameModePicker.instance.GameModeObject == null) {
            return;
        }

        if (!GameModePicker.instance.GameModeObject.IsDropItemsAllowed) return;
        if (GameModePicker.GameMode == GameMode.TeamDeathmatch) return;

        var smashedNumber = 0;
        foreach (var item in OwnedPickupItems) {
            // The count is raised before the master-client check, so clients that move nothing
            // still report how many boxes were smashed.
            smashedNumber++;
            if (!PhotonNetwork.isMasterClient)
                continue;
            var rndDir = Random.insideUnitSphere;
            rndDir.y = 0;
            rndDir = rndDir.normalized;
            // Worked example: DropOffset 0.5 gives a point 0.5 units out in a random horizontal
            // direction and 1 unit above the car.
            var pos = transform.position + DropOffset * rndDir + Vector3.up ;
            item.Drop(pos, onKill: true, useImpulse: true);
        }

        if (CarScript.Player != null && killerId == CarScript.Player.photonView.viewID) {
            _battleResultsCollector.SmashBoxes(smashedNumber);
        }
    }
}
