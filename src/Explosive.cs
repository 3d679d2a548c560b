/*
 * Implements an explosive vehicle that picks an enemy target and then detonates on a fuse, on
 * hitting scenery, or when an enemy comes within detonation range. Activate resets the per-launch
 * timers from the configured properties and subscribes to entity death and trash events, so a
 * destroyed target is dropped. EntityUpdate then runs each frame and finds a new target when the
 * current one is missing or no longer valid. TargetImmediate mode counts down a fuse and polls for
 * enemies in range on a think interval. TargetTimer mode explodes only after a target has set the
 * activated flag and both the think and safety timers have run out.
 */
using System;
using Tuna;
using ZalsaLix;

public class Explosive : Vehicle
{
	public enum ActivationModes
	{
		TargetImmediate = 0,
		TargetTimer = 1,
	}

	public ActivationModes ActivationMode { get; set; }
	/// <summary>
	/// Passed to PowerRule together with the energy attribute and SelfDestructTimePowerRule to
	/// compute the fuse while a target is held.
	/// </summary>
	public Vector2 SelfDestructTimeRange { get; set; }
	public float SelfDestructTimePowerRule { get; set; }
	public float SelfDestructInitialTime { get; set; }
	public float DetonationThinkTime { get; set; }
	public float DetonationRange { get; set; }
	public float DetonationSafetyTime { get; set; }
	public float TrailTimer { get; set; }
	public string SpriteActivated { get; set; }

	/// <summary>
	/// Cleared on trash and whenever the event listener sees this entity die or get trashed.
	/// </summary>
	private Entity mTarget;
	/// <summary>
	/// Set by SetTarget when it gets a non-null target; SetTarget(null) leaves it set, and only
	/// Activate resets it to false.
	/// </summary>
	private bool mActivated;
	private float mSelfDestructTimer;
	private float mDetonationThinkTimer;
	private float mDetonationSafetyTimer;
	private float mTrailTime;

	public override Entity Target
	{
		get { return mTarget; }
	}

	/// <summary>
	/// mob must be an Explosive or the cast throws; runtime timers are not copied because Activate
	/// resets them.
	/// </summary>
	public override void CloneConfiguration(Mob mob)
	{
		base.CloneConfiguration(mob);

		Explosive explosive = (Explosive)mob;
		explosive.ActivationMode = this.ActivationMode;
		explosive.SelfDestructTimeRange = this.SelfDestructTimeRange;
		explosive.SelfDestructTimePowerRule = this.SelfDestructTimePowerRule;
		explosive.SelfDestructInitialTime = this.SelfDestructInitialTime;
		explosive.DetonationThinkTime = this.DetonationThinkTime;
		explosive.DetonationRange = this.DetonationRange;
		explosive.DetonationSafetyTime = this.DetonationSafetyTime;
		explosive.TrailTimer = this.TrailTimer;
		explosive.SpriteActivated = this.SpriteActivated;
	}

	public override void Activate(Attributes attributes, Vector2 atPosition, float atAngle, Colony colony, Team team)
	{
		base.Activate(attributes, atPosition, atAngle, colony, team);

		mActivated = false;
		mSelfDestructTimer = SelfDestructInitialTime;
		mDetonationThinkTimer = DetonationThinkTime;
		mDetonationSafetyTimer = DetonationSafetyTime;
		mTrailTime = TrailTimer;

		// Listening to both events lets the explosive drop a target that goes away either way.
		TTEventManager.AddListener("OnEntityDeath", OnEntityDeadOrTrashedListener, this);
		TTEventManager.AddListener("OnEntityTrash", OnEntityDeadOrTrashedListener, this);

		float pitch, panning;
		GetSoundParameters(out pitch, out panning);
		App.sSoundManager.Play("MissileLaunch", pitch, panning, false, false);
	}

	protected override void OnTrash()
	{
		mTarget = null;
		base.OnTrash();
	}

	public override void EntityUpdate(float time)
	{
		base.EntityUpdate(time);

		// Find target
		if (mTarget == null || !CheckTargetValid())
		{
			// The null check ahead of CheckTargetValid keeps it from dereferencing a missing
			// target; if the search fails, SetTarget leaves mTarget null.
			FindSuitableTarget();
		}

		if (ActivationMode == ActivationModes.TargetImmediate)
		{
			if (mTarget != null)
			{
				// The fuse is recomputed from energy on every frame that has a target, before the
				// decrement below, so in effect it only runs down while no target is held.
				mSelfDestructTimer = PowerRule(mAttributes.energy, SelfDestructTimeRange, SelfDestructTimePowerRule);
			}

			// Check for detonate and explode
			mSelfDestructTimer -= time;
			// Hitting scenery or running out the fuse explodes at once and ignores the safety
			// timer.
			if (mCollidedWithScenery || mSelfDestructTimer <= 0)
			{
				Explode();
			}
			else
			{
				// The safety timer blocks only range detonation; fuse and collision detonation
				// ignore it.
				if (mDetonationSafetyTimer > 0f) { mDetonationSafetyTimer -= time; }

				mDetonationThinkTimer -= time;
				if (mDetonationThinkTimer <= 0f)
				{
					// Range checks run once per think interval rather than every frame; e.g. with
					// DetonationThinkTime 0.25 and 1/60 s frames, roughly every 15 frames.
					mDetonationThinkTimer = DetonationThinkTime;
					if (mDetonationSafetyTimer <= 0f && CheckForDetonationRange())
					{
						Explode();
					}
				}
			}
		}
		else
		{
			// TargetTimer mode has no fuse and no range test: once a target has activated the
			// explosive, the think timer acts as a delay that must expire along with the safety
			// timer.
			if (mDetonationSafetyTimer > 0f) { mDetonationSafetyTimer -= time; }

			if (mActivated)
			{
				mDetonationThinkTimer -= time;
				if (mDetonationSafetyTimer <= 0f && mDetonationThinkTimer <= 0f)
				{
					Explode();
				}
			}
		}

		// Skip trail if trashed
		if (IsTrashed) { return; }

		// Create trail
		if (TrailTimer > 0f)
		{
			mTrailTime -= time;
			if (mTrailTime <= 0)
			{
				// Adding the interval instead of resetting keeps any overshoot, so a long frame
				// emits one particle and carries the remaining debt into later frames.
				mTrailTime += TrailTimer;

				// The timer keeps advancing off screen, but particles are spawned only when
				// visible.
				if (IsOnScreen(false))
				{
					// Velocity follows Pitch with small random jitter in angle and speed; angle 0
					// gives (0, -speed).
					float angle = Pitch + App.sRandom.Range(-0.1f, +0.1f);
					float speed = mSpeed + App.sRandom.Range(-1.0f, +1.0f);
					Vector2 vel = new Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * speed;
					// A random entry of Team.ParticleColours is used as an index into
					// mTeamColours.
					int atc = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
					Color col = mTeamColours[atc];
					App.sParticleManager.AddParticle(Particle.ParticleType.SpotSmall, mPosition, vel, col, col, 1f);
				}
			}
		}

		// Debug rendering
		if (App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Explosives && !this.IsPlayer)
		{
			if (!App.sDebugRenderOptions.Entities)
			{
				StatRecordLine("~Cg~H:~Cw~{0,3:F0}~Cg~/~Cw~{1:F0} ~Cg~Regen:~Cw~{2:F2} ~Cg~Atk:~Cw~{3:F2}", Health, mHealthMax, mHealthRegenRate, mAttackDamage);
				StatRecordLine("~Cg~En:~Cw~{0:F2} ~Cg~St:~Cw~{1:F2} ~Cg~Sp:~Cw~{2:F2}", mAttributes.energy, mAttributes.strength, mAttributes.speed);
			}
			if (mTarget != null)
			{
				StatRecordLine("~Cg~Target:~Cw~{0} ~Cr~({1}) ", mTarget.Label, mTarget.Name);
			}
			else
			{
				StatRecord("~Cg~Fuse:~Cw~{0:F2} ", mSelfDestructTimer);
			}
			StatRecord("~Cg~Think:~Cw~{0:F2} ", mDetonationThinkTimer);
			if (mDetonationSafetyTimer > 0f)
			{
				StatRecord("~Cg~Safety:~Cw~{0:F2}", mDetonationSafetyTimer);
			}
			StatRecordLine("");
		}
	}

	private void FindSuitableTarget()
	{
		Entity target;
		// Squared so it can be compared with squared distances, as CheckTargetValid does.
		float attackRange = mAttackRange * mAttackRange;

		// Find attack target
		if (!Team.IsPlayer)
		{
			// Enemy explosives look only for the player and artifacts; player-team explosives look
			// for any basic non-flora target.
			target = (Entity)FindAttackTarget(mPosition, attackRange, Entity.TargetOptions.Player | Entity.TargetOptions.Artifacts, null);
		}
		else
		{
			target = (Entity)FindAttackTarget(mPosition, attackRange, Entity.TargetOptions.AllBasicNonFlora, null);
		}

		// Set target and activate pet
		SetTarget(target);
	}

	private bool CheckForDetonationRange()
	{
		// Distances are compared squared; e.g. DetonationRange 3 gives range2 9.
		float range2 = DetonationRange * DetonationRange;
		object victim_parent = null;
		float dist_sqr = 0f;
		Entity target;

		// Detonate on enemies
		if (!Team.IsPlayer)
		{
			// Check player distance
			if (TestTarget(mPosition, App.sGame.mPlayerShip, range2, ref victim_parent, ref dist_sqr, null)) { return true; }

			// Only artifacts in the manager's affect-targeting list are tested, and the first one
			// in range returns true.
			foreach (Artifact artifact in App.sArtifactManager.mAffectTargeting)
			{
				// Check artifact distances
				if (TestTarget(mPosition, artifact.mMob, range2, ref victim_parent, ref dist_sqr, null)) { return true; }
			}
		}
		else
		{
			// Detonate on non-player enemies
			foreach (Mob mob in App.sMobManager.ActiveMobs)
			{
				// Ignore anything but entities
				if (!(mob is Entity)) { continue; }

				// Ignore flora and invulnerable entities
				target = (Entity)mob;
				// Flora and entities immune to basic weapons never trigger detonation.
				if (target.IsFlora || !target.VulnerableToBasicWeapons) { continue; }

				if (TestTarget(mPosition, target, range2, ref victim_parent, ref dist_sqr, null)) { return true; }
			}
		}

		return false;
	}

	private bool CheckTargetValid()
	{
		// Check if attack target is available
		float attackRange = mAttackRange * mAttackRange;

		// A target stays valid only while it is targetable, vulnerable, on another team, within
		// the squared attack range and, when LineOfSight is set, visible through the distance
		// field; the object casts force a reference comparison of teams.
		if (mTarget.IsTargetable && mTarget.VulnerableToBasicWeapons && (object)mTarget.Team != (object)Team)
		{
			// Check for maximum attack range
			if ((mTarget.mPosition - mPosition).sqrMagnitude <= attackRange)
			{
				// Test for collisions in path to target
				if (!LineOfSight || DistanceField.LineOfSight(mPosition, mTarget.mPosition))
				{
					return true;
				}
			}
		}
		return false;
	}

	public void SetTarget(Entity target)
	{
		// Passing null clears only the target; the activated flag and any activated sprite stay as
		// they are.
		mTarget = target;
		if (target != null)
		{
			mActivated = true;

			if (SpriteActivated != null)
			{
				SetSpriteDef(SpriteActivated, true);
			}
		}
	}

	#region Events
	private void OnEntityDeadOrTrashedListener(string ev, object sender, object[] data)
	{
		// Compares references, so any overloaded equality on Entity is bypassed; a sender that is
		// not an Entity makes the cast throw.
		if ((object)mTarget == (object)(Entity)sender)
		{
			SetTarget(null);
		}
	}
	#endregion Events
}
