/*
 * Drives the client side of matchmaking through a state machine that Update polls, but only when
 * the config enables the matchmaker and the game mode has switched. It connects a TCP matchmaker
 * client to the configured host and port, then registers with the player id and tier. Server
 * callbacks for a host offer or a join notice move the machine on, and Update then points the
 * Photon connection component at the match's room and waits for the right room state. An error or
 * a kick disconnects from the matchmaker and lets the Photon component auto-connect on its own.
 * With the matchmaker off, auto-connect is on from the start.
 */
using System;
using DesertWars.Matchmaker;
using LordaraLib.MatchmakerShared;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
	partial class MatchmakerClient : MonoBehaviour
	{
		[Inject] private LordaraLib.ClientConfig.Config _config;
		[Inject] private LordaraLib.ServerClientUtils.RequestQueue _requestQueue;
		[Inject] private LordaraLib.SharedLogic.Modules.ExperienceModule _experienceModule;
		[SerializeField] private float _ConnectionTimeout = 10f;

		private ConnectAndJoinToGrabPoints _photonConnection;
		private MatchmakerClientFSM _fsm;
		private float _stateTime;
		private MatchmakerTcpClient<DesertWarsMatchmakerRequest, DesertWarsMatch, MatchingStats> _client;
		private string _error;
		private JoinMatchPromise<DesertWarsMatch> _hostMatchPromise;
		private DesertWarsMatch _match;
		private KickReason _kickReason;

		private void Start()
		{
			ContainerHolder.Container.BuildUp(this);
			_photonConnection = GetComponent<ConnectAndJoinToGrabPoints>();
			_photonConnection.AutoConnect = !_config.UseMatchmaker;

			_fsm = new MatchmakerClientFSM();
			// Every state entry restarts the per-state timer that the connection timeout reads.
			_fsm.EnterState += state => { _stateTime = 0; };
			if (_config.UseMatchmaker)
			{
				_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Inited);
			}
		}

		private void Update()
		{
			if (!_config.UseMatchmaker) return;
			if (!GameModePicker.IsGameModeSwitched) return;
			switch (_fsm.State)
			{
				case MatchmakerClientFSM.MatchmakerClientState.None:
					break;
				case MatchmakerClientFSM.MatchmakerClientState.WaitForConnect:
					// Connect builds a fresh client, then the event moves the machine to
					// Connecting, where the timeout counts from zero.
					Connect();
					_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Connect);
					_stateTime = 0;
					break;
				case MatchmakerClientFSM.MatchmakerClientState.Connecting:
					_stateTime += Time.deltaTime;
					// The machine counts as connected once the client can write. If it still
					// cannot after _ConnectionTimeout seconds (10 by default), the error path
					// runs.
					if (_client != null && _client.CanWrite)
					{
						_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Connected);
					}
					else if (_stateTime >= _ConnectionTimeout)
					{
						_error = "MM: Connection timed out";
						_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Error);
					}
					break;
				case MatchmakerClientFSM.MatchmakerClientState.Requesting:
					// Registration is sent on the frame this state is seen, and Sent then moves
					// the machine on.
					_client.Register(new ClientMatchmakerRegister<DesertWarsMatchmakerRequest>
					{
						MatchParams = new DesertWarsMatchmakerRequest
						{
							PlayerId = _requestQueue.PlayerId,
							Tier = _experienceModule.Tier
						}
					});
					_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Sent);
					break;
				case MatchmakerClientFSM.MatchmakerClientState.RequestSent:
					break;
				case MatchmakerClientFSM.MatchmakerClientState.Hosting:
					// This runs in two passes. The first gives the Photon component the match id
					// as the room name, marks it as host and turns auto-connect on. Later frames
					// wait for the room to be created or joined, then accept the host promise and
					// drop it.
					if (!_photonConnection.AutoConnect)
					{
						_photonConnection.IsHost = true;
						_photonConnection.RoomId = _hostMatchPromise.Match.Id.ToString();
						_photonConnection.AutoConnect = true;
					}
					else if (_photonConnection.PunState == ConnectAndJoinToGrabPoints.State.RoomCreated ||
							 _photonConnection.PunState == ConnectAndJoinToGrabPoints.State.RoomJoined)
					{
						_hostMatchPromise.TryAnswer(true);
						_hostMatchPromise = null;
						_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Sent);
					}
					break;
				case MatchmakerClientFSM.MatchmakerClientState.Joining:
					// This follows the same two-pass pattern as Hosting, but as a joiner, and only
					// RoomJoined counts.
					if (!_photonConnection.AutoConnect)
					{
						_photonConnection.RoomId = _match.Id.ToString();
						_photonConnection.AutoConnect = true;
					}
					else if (_photonConnection.PunState == ConnectAndJoinToGrabPoints.State.RoomJoined)
					{
						_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Sent);
					}
					break;
				case MatchmakerClientFSM.MatchmakerClientState.WaitJoin:
					break;
				case MatchmakerClientFSM.MatchmakerClientState.Error:
					if (_error != null)
					{
						Debug.Log(_error);
					}
					Disconnect();
					// Turning auto-connect on lets the Photon component connect without
					// matchmaking after a failure.
					_photonConnection.AutoConnect = true;
					_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.ErrorReported);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void OnApplicationPause(bool paused)
		{
			// The paused flag is not read, so whether pausing or resuming, the matchmaker link is
			// dropped only when Photon reports no connection.
			if (!PhotonNetwork.connected)
			{
				Disconnect();
			}
		}

		private void OnDestroy()
		{
			Disconnect();
		}

		public void Connect()
		{
			Debug.Log("MM: Connect");
			if (_client != null)
			{
				Disconnect();
				if (_client != null)
				{
					Debug.LogError("MM: client cant be disposed", this);
					return;
				}
			}
			// MatchmakerURL must be host:port, so "mm:7000" gives host mm and port 7000. A missing
			// or non-numeric port throws here.
			var matchmakerParts = _config.MatchmakerURL.Split(':');
			var host = matchmakerParts[0];
			var port = int.Parse(matchmakerParts[1]);
			_client = MatchmakerClientFactory.CreateTcp<DesertWarsMatchmakerRequest, DesertWarsMatch, MatchingStats>(host, port);
			_client.OnHostMatch += OnHostMatch;
			_client.OnJoinMatch += OnJoinMatch;
			_client.OnKicked += OnKicked;
		}

		private bool? OnHostMatch(JoinMatchPromise<DesertWarsMatch> response)
		{
			// The promise is kept for the Hosting state, which answers it with true once the room
			// exists, and null goes back to the client.
			_hostMatchPromise = response;
			_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Host);
			return null;
		}

		private bool OnJoinMatch(DesertWarsMatch match)
		{
			_match = match;
			_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Join);
			return false;
		}

		private void OnKicked(KickReason kickReason)
		{
			_kickReason = kickReason;
			// The message records the state at the moment of the kick, and the Error state logs
			// it.
			_error = "MM: Kicked. Reason: " + kickReason + " State: " + _fsm.State;
			_fsm.ProcessEvent(MatchmakerClientFSM.MatchmakerClientEvent.Error);
		}

		private void Disconnect()
		{
			Debug.Log("MM: Disconnect");
			// Dispose errors are logged instead of thrown, and _client is cleared either way so
			// Connect can build a new client.
			try
			{
				if (_client != null)
				{
					_client.Dispose();
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex, this);
			}
			_client = null;
		}
	}
}
