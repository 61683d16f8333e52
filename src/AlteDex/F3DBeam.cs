/*
 * Drives a line-renderer weapon beam. It raycasts from the emitter along its forward axis and
 * stretches the line to the nearest hit that is not the owner's own hitbox. It then places the
 * impact and muzzle effects and deals damage according to fxType, but only on the client whose
 * PhotonView is mine. One-shot beams raycast once per OnShoot, and the others raycast every
 * FixedUpdate. ApplyWeaponDef and SetF3DFxController must be called before any raycast, and
 * SetTurret before IsShootContinuing. After a shot the beam either steps through timed texture
 * frames (Animate, OnFrameStep) or, in alpha mode, has its gradient reset in OnShoot and faded by
 * Update.
 */
using DesertWars;
using UnityEngine;
using LordaraLib.SharedLogic.Modules;

namespace AlteDex
{
	[RequireComponent(typeof(LineRenderer))]
    public partial class F3DBeam : MonoBehaviour, WeaponDefDependent
    {
        public F3DFXType fxType;
        // A one-shot beam hits once when fired; the others hit on every physics step while they last.
        public bool OneShot;
        /// <summary>
        /// Frames shown in turn by Animate and OnFrameStep; when AnimateUV is off, Awake puts the
        /// first one on the material.
        /// </summary>
        public Texture[] BeamFrames = new Texture[0];
        public float FrameStep;
        /// <summary>
        /// Texture tiling is the beam length times beamScale / 10, so a 40-unit beam with beamScale
        /// 2 tiles 8 times.
        /// </summary>
        public float beamScale;
        /// <summary>
        /// Overwritten by ApplyWeaponDef with the def's MaxDistance; also the distance limit used
        /// in IsShootContinuing.
        /// </summary>
        public float MaxBeamLength;
        public bool AnimateUV;
        public float UVTime;
        public Transform rayImpact;
        public Transform rayMuzzle;
        /// <summary>
        /// Distance the impact effect is pushed out from the hit surface along its normal.
        /// </summary>
        public float fxOffset;
        // Alpha mode: the line fades out after each shot instead of stepping through the frames.
        [SerializeField] private bool _useLineAlpha;

        LineRenderer lineRenderer;
        float initialBeamOffset;
        Gradient _gradient;
        GradientAlphaKey[] _defaultAlphaKeys;
        GradientColorKey[] _defaultColorKeys;
        GradientAlphaKey[] _alphaKeys;
        F3DPlayerTurretController2 _turret;
        F3DFXController _fxController;
        int frameNo;
        /// <summary>
        /// Id of the pending frame timer, or -1 when none is scheduled.
        /// </summary>
        int FrameTimerID = -1;
        RaycastHit hitPoint;
        /// <summary>
        /// Previous hit, kept across misses; compared with each new hit to time how long the beam
        /// stays on one target.
        /// </summary>
        RaycastHit? lastHit;
        /// <summary>
        /// Seconds the beam has stayed on the same transform; drives plasma damage and tint.
        /// </summary>
        float _timeOnTargetFire;
        float beamLength;
        float animateUVTime;

        public PhotonView DamagerViewId { get; set; }

        //Cache the component
        void Awake()
        {
            lineRenderer = GetComponent<LineRenderer>();

            //Set a random offset to avoid emitter animations pattering
            if (!AnimateUV && BeamFrames.Length > 0)
                lineRenderer.material.mainTexture = BeamFrames[0];

            // The offset lies between 0 and 5 and only shifts the UV scroll computed in
            // FixedUpdate.
            initialBeamOffset = Random.Range(0.0f, 5.0f);
            if (_useLineAlpha)
            {
                // Alpha mode caches the gradient and its keys; Update rewrites the alpha keys and
                // assigns the gradient back each frame.
                _gradient = lineRenderer.colorGradient;
                _defaultAlphaKeys = lineRenderer.colorGradient.alphaKeys;
                _defaultColorKeys = lineRenderer.colorGradient.colorKeys;
                _alphaKeys = lineRenderer.colorGradient.alphaKeys;

                // Three points: the start, a middle vertex at a fifth of the length, and the end,
                // the last two set in Raycast.
                lineRenderer.positionCount = 3;
            }
        }

        public void OnShoot()
        {
            if(OneShot)
            {
                Raycast();
            }
            if(!_useLineAlpha)
            {
                if (BeamFrames.Length > 1)
                    Animate();
            }
            else
            {
                for (int i = 0; i < _defaultAlphaKeys.Length; i++)
                {
                    // Restarts the fade: the first alpha key goes to 0 and all others to 1, and
                    // Update then decays them toward 0.
                    _defaultAlphaKeys[i].alpha = (i == 0) ? 0 : 1;
                }
            }
            
        }

		/// <summary>
		/// Hit buffer shared by every beam instance; RaycastNonAlloc fills at most 20 entries, so
		/// further hits are dropped.
		/// </summary>
		private static RaycastHit[] raycastHits = new RaycastHit[20];

        public void SetTurret(F3DPlayerTurretController2 turret)
        {
            _turret = turret;
        }

        public void SetF3DFxController(F3DFXController fxController)
        {
            _fxController = fxController;
        }

		void OnDespawned()
		{
			frameNo = 0;

			// Cancels a frame animation still running so a pooled beam does not keep swapping
			// textures after despawn.
			if (FrameTimerID != -1)
			{
				F3DTime.time.RemoveTimer(FrameTimerID);
				FrameTimerID = -1;
			}
		}

		private WeaponUpgradeDef _weaponDef;

		void Raycast()
		{
            // ApplyWeaponDef must have run first, because the def supplies range, damage and
            // impulse.
            if (_weaponDef == null) throw new System.NullReferenceException();

            Ray ray = new Ray(transform.position, transform.forward);
			// Tiling used when nothing is hit; replaced below by the hit-based length when there
			// is a hit.
			float realLength = MaxBeamLength * (beamScale / 10.0f);

            bool isHit = false;
			float minDist = float.MaxValue;
			// Layer mask -1 tests every layer; trigger colliders are ignored.
			int raycastsCount = Physics.RaycastNonAlloc(transform.position, transform.forward, raycastHits, _weaponDef.MaxDistance, -1, QueryTriggerInteraction.Ignore);
			for (int i = 0; i < raycastsCount; i++)
			{
                // Skips the owner's own hitbox so the beam passes through its own car.
                if (raycastHits[i].collider == _fxController.OwnerCar.damageable.hitBox) continue;

				// RaycastNonAlloc results are unordered, so the nearest remaining hit is found by
				// comparing distances.
				if (raycastHits[i].distance < minDist)
                {
					minDist = raycastHits[i].distance;
					hitPoint = raycastHits[i];
                }

                isHit = true;
            }

            if (isHit)
            {
                // Time on target grows only while consecutive raycasts hit the same transform; a
                // new target or a miss resets it to 0. Inside FixedUpdate, Time.deltaTime is the
                // fixed step.
                if(lastHit != null)
                {
                    if(hitPoint.transform == lastHit.Value.transform)
                    {
                        _timeOnTargetFire += Time.deltaTime;
                    }
                    else
                    {
                        _timeOnTargetFire = 0;
                    }
                }
                else
                {
                    _timeOnTargetFire = 0;
                }

                lastHit = hitPoint;
                beamLength = Vector3.Distance(transform.position, hitPoint.point);

                //Renderer
                if (!_useLineAlpha)
                {
                    // Point 1 is placed along z at the hit distance, so the line runs straight
                    // along the beam's forward axis.
                    lineRenderer.SetPosition(1, new Vector3(0, 0, beamLength));
                }
                else
                {
                    // For a 50-unit hit, the middle point sits at z = 10 and the end at z = 50.
                    lineRenderer.SetPosition(1, new Vector3(0, 0, beamLength / 5f));
                    lineRenderer.SetPosition(2, new Vector3(0, 0, beamLength));
                }


                realLength = beamLength * (beamScale / 10.0f);

                //Impacts if any
                switch (fxType)
                {
                    case F3DFXType.Sniper:
                        {
                            _fxController.SniperImpact(hitPoint.point + (hitPoint.normal * fxOffset));
                            // Sniper and RailGun deal the full def damage on each raycast, scaled
                            // by the controller's DamageKoeff; only the owning client applies it.
                            if (DamagerViewId.isMine)
                                F3DProjectile.TryToApplyDamage(DamagerViewId.viewID,
                                    transform, 
                                    hitPoint.transform.gameObject, 
                                    _weaponDef.PhysImpulse, 
                                    hitPoint.point, 
                                    _weaponDef.Damage * _fxController.DamageKoeff);
                            break;
                        }
					case F3DFXType.RailGun:
						{
                            _fxController.RailgunImpact(hitPoint.point + (hitPoint.normal * fxOffset));
                            if (DamagerViewId.isMine)
                                F3DProjectile.TryToApplyDamage(DamagerViewId.viewID,
                                    transform, 
                                    hitPoint.transform.gameObject, 
                                    _weaponDef.PhysImpulse,
                                    hitPoint.point, 
                                    _weaponDef.Damage * _fxController.DamageKoeff);
                            break;
                        }
                    case F3DFXType.PlasmaBeam:
                        {
                            if (DamagerViewId.isMine)
                            {
                                // Damage ramps with time on target. With PlasmaBeamTimeToMaxDamage
                                // 2 and 1 second on target, t = 0.5, so both the factor and the
                                // tint land halfway between min and max. Multiplying by deltaTime
                                // makes Damage a per-second rate.
                                float t = Mathf.Clamp(_timeOnTargetFire / _fxController.PlasmaBeamTimeToMaxDamage, 0f, 1f);
                                float damageKoeff = Mathf.Lerp(_fxController.PlasmaBeamMinDamageKoeff, _fxController.PlasmaBeamMaxDamageKoeff, t);
                                Color color = Color.Lerp(_fxController.PlasmaBeamColorOfMinDamage, _fxController.PlasmaBeamColorOfMaxDamage, t);
                                var renderers = GetComponentsInChildren<Renderer>();
                                foreach(var r in renderers)
                                {
                                    // Renderer.material gives each renderer its own material
                                    // instance, so the tint changes only this beam.
                                    r.material.SetColor("_TintColor", color);
                                }

                                F3DProjectile.TryToApplyDamage(DamagerViewId.viewID,
                                    transform,
                                    hitPoint.transform.gameObject, 
                                    _weaponDef.PhysImpulse, 
                                    hitPoint.point,
                                    _weaponDef.Damage * Time.deltaTime * damageKoeff * this._fxController.DamageKoeff);
                            }
                            break;
                        }
					case F3DFXType.LaserTazer:
						{
                            if (DamagerViewId.isMine)
                            {
                                // Per-second damage with no ramp.
                                F3DProjectile.TryToApplyDamage(DamagerViewId.viewID,
                                    transform, 
                                    hitPoint.transform.gameObject, 
                                    _weaponDef.PhysImpulse,
                                    hitPoint.point,
                                    _weaponDef.Damage * Time.deltaTime * this._fxController.DamageKoeff);
                            }

							break;
						}
                    default:
                        break;
                }

                if (rayImpact)
                    rayImpact.position = hitPoint.point - (transform.forward * 0.5f);
            }
            else
            {
                _timeOnTargetFire = 0;
            }

            if (rayMuzzle)
                rayMuzzle.position = transform.position + transform.forward * 0.1f;


            //Scrolling UV
            lineRenderer.material.SetTextureScale("_MainTex", new Vector2(realLength, 1));
        }

        void OnFrameStep()
        {
            // Shows frame frameNo, then advances it and wraps to 0 past the last frame.
            lineRenderer.material.mainTexture = BeamFrames[frameNo];
            frameNo++;

			if (frameNo == BeamFrames.Length)
				frameNo = 0;
		}

        void Animate()
        {
            if (BeamFrames.Length > 1)
            {
                frameNo = 0;

				lineRenderer.material.mainTexture = BeamFrames[frameNo];

				//Setup
				FrameTimerID = F3DTime.time.AddTimer(FrameStep, BeamFrames.Length - 1, OnFrameStep);
                frameNo = 1;
            }
        }

		public void SetOffset(float offset)
		{
			fxOffset = offset;
		}

		//Updates beam raycast
		void FixedUpdate()
        {
            //Update texture animation
            if (AnimateUV)
            {
                animateUVTime += Time.deltaTime;
                // animateUVTime wraps to 0 once past 1, so the offset cycles from
                // initialBeamOffset up to about UVTime above it.
                if (animateUVTime > 1)
                    animateUVTime = 0;

                lineRenderer.material.SetTextureOffset("_MainTex", new Vector2(animateUVTime * UVTime + initialBeamOffset, 0));
            }
            // Continuous beams raycast, and so deal damage, on every physics step.
            if(!OneShot)
                Raycast();
        }

        /// <summary>
        /// Apply def for this beam
        /// </summary>
        public void ApplyWeaponDef(WeaponUpgradeDef weaponDef)
        {
            _weaponDef = weaponDef;
            MaxBeamLength = _weaponDef.MaxDistance;
        }

		/// <summary>
		/// Use lased hit point to identify, is Shoot Continiung stil in process or not
		/// </summary>
		/// <returns></returns>
		public bool IsShootContinuing()
        {
            switch (fxType)
            {
                case F3DFXType.LaserTazer:
			    {
                        // True only while the last hit belongs to a live car, the turret has
                        // lacked a target for less than MaxTimeWithoutTarget, and the stored hit
                        // point is within MaxBeamLength. Since lastHit survives misses, this
                        // checks the most recent hit rather than the current step.
                        if ((this.lastHit != null) && (this.lastHit.Value.transform.root.GetComponent<CarScript>()) && (this.lastHit.Value.transform.root.GetComponent<CarScript>().damageable.isAlive) && (this._turret.TimeWithouTarget < _fxController.MaxTimeWithoutTarget) && (Vector3.Distance(this.lastHit.Value.point, this.transform.position) < this.MaxBeamLength))
                        {
                            return true;
                        }

                        return false;
                    }
                default:
                {
                    return false;
                }
            }

        }

        private void Update()
        {
            if (this._useLineAlpha && this.lineRenderer.enabled)
            {
                for (int i = 0; i < _defaultAlphaKeys.Length; i++)
                {
                    // Each frame every alpha key moves 2 × deltaTime of the way to 0; at 60 fps
                    // that is about 3.3% per frame.
                    _defaultAlphaKeys[i].alpha = Mathf.Lerp(_defaultAlphaKeys[i].alpha, 0, Time.deltaTime * 2f);
                }

                // The keys are set on the cached gradient, which is then assigned back so the line
                // shows the new alpha.
                _gradient.SetKeys(_defaultColorKeys, _defaultAlphaKeys);
                lineRenderer.colorGradient = _gradient;
            }
        }
    }
}
