/*
 * Handles a networked pickup that a player collects by driving into its trigger and that the
 * master client can throw back into play. The client owning the car calls Pickup, which sends
 * PunPickup to every client through the server. Each client then applies the effect, hides the
 * item and deactivates it after 1.5 s. Drop runs only on the master client and broadcasts
 * PunRespawn, which reactivates the item, places it and pushes it. Two static sets hold enabled
 * and disabled instances, which PickupDropOnDestroy reads. Ownership is looked up from scoreboard
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using AlteDex;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using UnityEngine.Events;
using DesertWars;

public partial class PickupItem : Photon.MonoBehaviour, IPunObservable
{
    /// <summary>
    /// The [Inject] fields are filled by BuildUp in Awake, so code that reads them must run after
    /// Awake.
    /// </summary>
    [Inject] private ScoreboardStateHolder _scoreboardStateHolder;
    [Inject] private QualitySettingsManager _qualitySettingsManager;
    [Inject] private LordaraLib.SharedLogic.Modules.ExperienceModule _expModule;
    [Inject] private BattleResultsCollector _battleResultsCollector;

    [SerializeField] private PickableType _pickableType;
    [SerializeField] private int spawnPointId;
    [SerializeField] private float _impulse;
    [SerializeField] private float _sideImpulseCoeff;
    [SerializeField] private float maxLightAlpha;
    [SerializeField] private ParticleSystem _light;
    [SerializeField] private Transform _lightLowQuality;
    [SerializeField] private LightRay _lightLowQualityRay;
    [SerializeField] private Gradient _baseGrad;
    [SerializeField] private Gradient _blueGrad;
    [SerializeField] private Gradient _redGrad;
    [SerializeField] private GameObject _trigger;
    [SerializeField] private GameObject _model;
    [SerializeField] private Transform _pickupEffectPrefab;

    public UnityAction OnDrop;
    /// <summary>
    /// Set while a pickup RPC is in flight so repeated trigger contacts send only one request; it
    /// is cleared when the sender receives its own RPC.
    /// </summary>
    public bool SentPickup;
    private Rigidbody _rigidbody;
    private bool isPickedUp;
    private bool wasGrounded;
    /// <summary>
    /// This handle lets PunRespawn cancel a pending deactivation.
    /// </summary>
    private Coroutine _waitAndDisable;

    /// <summary>
    /// These defaults apply only where Unity serialization does not supply inspector values for the
    /// serialized fields.
    /// </summary>
    public PickupItem()
    {
        maxLightAlpha = 100;
        _impulse = 1000;
        _sideImpulseCoeff = 0.33f;
        OnDrop = () => { };
    }

    /// <summary>
    /// Scans every scoreboard player for one whose Items contains this view id and returns that
    /// player's UnitId, or null when none does.
    /// </summary>
    public int? OwnerId
    {
        get {
            var owner = _scoreboardStateHolder.State.Players.FirstOrDefault(
                plr => plr.Items.Contains(photonView.viewID));
            if (owner == null)
                return null;
            return owner.UnitId;
        }
    }

    public bool IsGrounded()
    {
        // An item counts as grounded when it is nearly still, for example at a speed of 0.05.
        return _rigidbody.velocity.magnitude < 0.1f;
    }

    public void Update()
    {
        var isGroundedNow = IsGrounded();
        if (_pickableType == PickableType.PickableHealth)
        {
            if (isGroundedNow && !isPickedUp)
            {
                // On the first grounded frame the light is reset to invisible, so the fade-in
                // always starts from zero.
                if (!wasGrounded)
                {
                    _light.startColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    _lightLowQuality.localScale = new Vector3(1.0f, 0.0f, 1.0f);
                }
                var targetColor = new Color(1.0f, 1.0f, 1.0f, 0.8f);
                // Lerp by deltaTime covers that fraction of the remaining gap each frame, about
                // 1.7% at 60 fps, so the light approaches its target gradually.
                _light.startColor = Color.Lerp(_light.startColor, targetColor, Time.deltaTime);
                _lightLowQuality.localScale = Vector3.Lerp(_lightLowQuality.localScale, Vector3.one, Time.deltaTime);
            }
            if (isPickedUp)
            {
                // After a pickup the light fades out at twice the fade-in rate.
                _light.startColor = Color.Lerp(_light.startColor, new Color(1.0f, 1.0f, 1.0f, 0.0f), Time.deltaTime * 2.0f);
                _lightLowQuality.localScale = Vector3.Lerp(_lightLowQuality.localScale, new Vector3(1.0f, 0.0f, 1.0f), Time.deltaTime);
            }
        }
        wasGrounded = isGroundedNow;
    }
    
    void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
        _rigidbody = GetComponent<Rigidbody>();
        if (_pickableType == PickableType.PickableHealth)
        {
            // Only one light visual is active: the particle light, or the scaled low-quality ray
            // when quality is Low.
            _light.gameObject.SetActive(_qualitySettingsManager.CurrentQuality != QualityLevel.Low);
            _lightLowQuality.gameObject.SetActive(_qualitySettingsManager.CurrentQuality == QualityLevel.Low);
        }
    }

    private void SetMainLightColor(Gradient grad)
    {
        // The colorOverLifetime module writes through to the particle system, so assigning to this
        // local copy changes the light.
        var properties = _light.colorOverLifetime;
        properties.enabled = true;
        properties.color = grad;
    }

    /// <summary>
    /// Resetting these flags and visuals lets a pooled item that is reactivated by PunRespawn
    /// behave like a fresh one.
    /// </summary>
    void OnEnable()
    {
        wasGrounded = false;
        isPickedUp = false;
        _trigger.SetActive(true);
        _model.SetActive(true);
        if (_pickableType == PickableType.PickableHealth)
        {
            _light.startColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            _lightLowQuality.localScale = new Vector3(1.0f, 0.0f, 1.0f);
            if (_pickableType == PickableType.PickableHealth)
            {
                SetMainLightColor(_baseGrad);
                _lightLowQualityRay.SetColor(Color.yellow);
            }
        }
        AllPickupItems.Add(this);
        if (DisabledPickupItems.Contains(this))
        {
            DisabledPickupItems.Remove(this);
        }
    }

    void OnDisable()
    {
        if (AllPickupItems.Contains(this))
            AllPickupItems.Remove(this);
        // Every disabled item joins this set, and the drop-on-death logic picks items from it.
        DisabledPickupItems.Add(this);
    }

    void OnDestroy() {
        // Destroyed items are removed so the static set keeps no references to them.
        if (DisabledPickupItems.Contains(this)) {
            DisabledPickupItems.Remove(this);
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        CarScript car = other.transform.root.GetComponent<CarScript>();
        // Only the client that owns the car acts on a contact, and only when that car's hit box,
        // not another collider, enters a live car.
        if (car == null || !car.photonView.isMine)
        {
            return;
        }
        
        if (other != car.damageable.hitBox)
            return;
        if (!car.damageable.isAlive)
            return;

        if (_expModule.IsNoob)
        {
            // When _expModule.IsNoob is set, a car outside CarScript.PlayerTeam with a CurrScore
            // above 2 is refused; a score of 3 blocks the pickup and a score of 2 allows it.
            if (car.Team != CarScript.PlayerTeam && car.CurrScore > 2)
            {
                return;
            }
        }
        Pickup(car.photonView);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // The owner streams position, and readers overwrite their copy with no smoothing.
            stream.SendNext(gameObject.transform.position);
        }
        else
        {
            Vector3 position = (Vector3)stream.ReceiveNext();
            gameObject.transform.position = position;
        }
    }

    /// <summary>
    /// Raised only on the client that requested the pickup, with the spawn point id.
    /// </summary>
    public static event System.Action<int> PickedUp = delegate { };
    static public HashSet<PickupItem> DisabledPickupItems = new HashSet<PickupItem>();
    static public HashSet<PickupItem> AllPickupItems = new HashSet<PickupItem>();

    private void Pickup(PhotonView pickuper)
    {
        if (SentPickup)
        {
            return;
        }

        SentPickup = true;
        // AllViaServer delivers PunPickup to every client, including the sender, in the order the
        // server relays it.
        photonView.RPC("PunPickup", PhotonTargets.AllViaServer, pickuper.viewID);
        PickedUp(spawnPointId);
    }

    [PunRPC]
    public void PunPickup(int pickuperPhotonView, PhotonMessageInfo msgInfo)
    {
        if (msgInfo.sender.IsLocal)
        {
            SentPickup = false;
        }

        // An RPC that arrives after the item has been deactivated is ignored.
        if (!gameObject.GetActive())
        {
            Debug.Log("Ignored PU RPC, cause item is inactive. " + gameObject);
            return;
        }

        if (CarScript.Player != null && CarScript.Player.ViewId == pickuperPhotonView) {
            _battleResultsCollector.OnPickup();
        }

        var owner = CarScript.GetByViewId(pickuperPhotonView);
        if (owner != null) {
            owner.OnPickUp(_pickableType);
        }

        // Only the client owning the picking car reports to the server, so the server gets one
        // message per processed pickup.
        if (owner != null && owner.photonView.isMine) {
            var msg = new DesertWarsClientMessage {
                OnPickupItem = new PickupItemEvent {
                    ItemId = photonView.viewID,
                    PickupSpawnpointId =
                    this.spawnPointId,
                    PlayerPhotonViewId = pickuperPhotonView,
                    PickableType = _pickableType
                }
            };
            PhotonServerInterface.SendMessageToServer(msg);
        }

        if (_pickableType == PickableType.PickableHealth)
        {
            var pickuperCar = CarScript.GetByViewId(pickuperPhotonView);
            // The health light turns blue when the picker is on the local player's team, and red
            // otherwise, including when no car matches the view id.
            if (pickuperCar != null && pickuperCar.Team == CarScript.PlayerTeam)
            {
                SetMainLightColor(_blueGrad);
                _lightLowQualityRay.SetColor(Color.blue);
            }
            else
            {
                SetMainLightColor(_redGrad);
                _lightLowQualityRay.SetColor(Color.red);
            }
            _light.startColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            _lightLowQuality.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }

        isPickedUp = true;

        PlayPickupSound(transform.position);
        
        // The trigger and model are hidden at once to block further contacts, while the object
        // stays active for the effect and the delayed disable.
        _trigger.SetActive(false);
        _model.SetActive(false);

        F3DPoolManager.Pools["GeneratedPool"].Spawn(_pickupEffectPrefab, transform.position, Quaternion.identity);
        
        _waitAndDisable = StartCoroutine(WaitAndDisable());
    }

    IEnumerator WaitAndDisable()
    {
        // Deactivation triggers OnDisable, which puts the item into DisabledPickupItems.
        yield return new WaitForSeconds(1.5f);
        _waitAndDisable = null;
        gameObject.SetActive(false);
    }

    public void Drop(Vector3 newPosition, bool onKill = false, bool randomizeDirection = true, bool useImpulse = true)
    {
        // Worked example with the defaults: 1000 × 0.33 = 330, doubled to 660 when the drop is not
        // from a kill. The sideways strength is then drawn from 330–660, or 165–330 on a kill. The
        // upward push is 900–1100. Without randomizeDirection the push is straight up, and without
        // useImpulse it is zero.
        if (PhotonNetwork.isMasterClient) {
            float impulseCoeff = _impulse * _sideImpulseCoeff;
            if (!onKill)
                impulseCoeff *= 2;

            var angle = Random.Range(0, 360);
            var impulseVal = Random.Range(impulseCoeff / 2, impulseCoeff);
            var x = 0f;
            var z = 0f;
            if (randomizeDirection)
            {
                x = impulseVal * Mathf.Cos(angle);
                z = impulseVal * Mathf.Sin(angle);
            }

            var upForce = Random.Range(0.9f, 1.1f);
            var impulse = new Vector3(x, _impulse * upForce, z);
            if (!useImpulse)
                impulse = Vector3.zero;

            // In GrabPoints mode the server is also told that the item was dropped.
            if (GameModePicker.GameMode == GameMode.GrabPoints) {
                var msg = new DesertWarsClientMessage {
                    OnDropItem = new PickupItemEvent {
                        ItemId = photonView.viewID,
                    }
                };
                PhotonServerInterface.SendMessageToServer(msg);
            }

            photonView.RPC("PunRespawn", PhotonTargets.AllViaServer, newPosition, impulse);
        }
    }
    
    [PunRPC]
    internal void PunRespawn(Vector3 pos, Vector3 impulse)
    {
        // A client whose game mode forbids drops ignores the respawn and leaves the item where it
        // is.
        if (GameModePicker.instance != null && GameModePicker.instance.GameModeObject != null
            && !GameModePicker.instance.GameModeObject.IsDropItemsAllowed) {
            return;
        }
        DisabledPickupItems.Remove(this);
        if (gameObject != null) {
            gameObject.SetActive(true);
            OnDrop();
        }

        // If the item was picked up less than 1.5 s earlier, its pending deactivation is stopped
        // so the respawned item stays active.
        if (_waitAndDisable != null) {
            StopCoroutine(_waitAndDisable);
        }

        this.gameObject.transform.position = pos;
        // Velocity is cleared so the impulse starts from rest.
        this._rigidbody.velocity = Vector3.zero;
        this._rigidbody.AddForce(impulse, ForceMode.Impulse);
    }

    public void PlayPickupSound(Vector3 pos)
    {
        MasterAudio.PlaySound3DAtVector3("PickUp", transform.position);
    }
}
