/*
 * Implements a plant entity that grows a tree of branches and leaves from a species definition,
 * gains levels over time and can spawn mobs from its leaves. Script keywords registered in
 * InitialiseApp parse their parameters, create a Flora and call Activate. Activate resolves the
 * species, placement and leaf type, then resets all growth, dormancy and spawn state, so any
 * per-call settings have to be written after it. Each EntityUpdate first applies pending auto
 * level-ups, then drives the base stalk, ageing, spawning, dormancy and particles. The placement
 * helpers ray-march the distance field to find a spot and an open direction to grow toward.
 */
using ZalsaLix;
using System;
using System.Collections.Generic;
using Tuna;

using Debug = Tuna.TTDebug;
using Mathf = Tuna.TTMathf;

public class Flora : Entity
{
	public enum Ability
	{
		None = 0,
		Artifact = 1,
		Terraform = 2,
	};

	[Flags]
	public enum PlantFinder
	{
		/// <summary>
		/// Each flag is tested on its own in Activate, and Colony takes precedence over Snap when a
		/// colony is supplied.
		/// </summary>
		None = 0, // Leave position and angle untouched
		Colony = (1<<0), // Find position & angle within colony bounds
		Snap = (1<<1), // Find nearest position and angle within bounds
		Angle = (1<<2), // Find an angle which doesn't intersect any wall
	};

	public enum SpawnRules
	{
		Dyson = 0,
		Defense = 1,
	};
	
	/// <summary>
	/// Margin added on every side of the stalk's bounding box when the clip region is rebuilt.
	/// </summary>
	const float ClipBorder = 3f;
	/// <summary>
	/// Ray length for the position search; FindGrowPositionAngle multiplies it by the retry number
	/// plus one, so passes use 32, 64, 96, 128 and 160.
	/// </summary>
	public const float FindPositionGrowthLength = 32;
	/// <summary>
	/// Short ray length used only to probe for walls around a point in FindGrowAngle.
	/// </summary>
	const float FindAngleGrowthLength = 6;

	/// <summary>
	/// Resolved by name in Activate, which throws if no species matches; most properties read
	/// through it afterwards.
	/// </summary>
	public FloraSpecies mSpecies;
	public Entity mLeafType;
	/// <summary>
	/// Must be set before Activate, which first tries it as a mob prototype name and otherwise as a
	/// sprite name.
	/// </summary>
	public string mCustomLeafTypeName;

	/// <summary>
	/// Root of the branch and leaf tree: rendering, growth, bounding boxes and every leaf or branch
	/// search go through it.
	/// </summary>
	FloraElement mBaseStalk;
	/// <summary>
	/// While set, the next EntityUpdate skips all processing and clears it.
	/// </summary>
	bool mRootGrowing;

	public float mGrowAngle;

	public FloraLeaf mHeadLeaf;
	/// <summary>
	/// Zero means awake, a positive value counts down to waking, and a negative value means dormant
	/// until the colony meets the player or the player ship comes within ActivationRange.
	/// </summary>
	public float mDormantTimer;

	float mHeartbeatTime;
	float mHeartbeatTimer;
	/// <summary>
	/// Phase that climbs from 0 toward PI after each beat; its sine gives the weight of the
	/// heartbeat colour blend.
	/// </summary>
	float mHeartbeatAngularVelocity;

	/// <summary>
	/// mSpawnCount is the number of live spawns and is decreased by RemoveEntity, whereas
	/// mSpawnTotalCount only ever grows and is compared against SpawnTotal.
	/// </summary>
	int mSpawnCount;
	int mSpawnTotalCount;
	/// <summary>
	/// Cap on concurrent spawns; 0 means no cap in TrySpawn.
	/// </summary>
	public int mSpawnMax;
	float mSpawnTimer;
	public List<Entity> mSpawnedEntities;
	public AIGroup mSpawnedGroup;

	/// <summary>
	/// Counts down each update; while positive the flora neither ages nor spawns and emits grey
	/// particles instead.
	/// </summary>
	float mInfectedTime;

	int mCurrentLevel;
	/// <summary>
	/// Float compared for exact equality with the int level in IsMature; the LevelMax script
	/// parameter can override it after Activate.
	/// </summary>
	float mMaxLevel;
	float mAge;
	float mCurrentLevelAge;

	/// <summary>
	/// Number of levels to grow instantly at the start of the next update, followed by mAutoSpawn
	/// immediate spawns.
	/// </summary>
	int mAutoLevelUp;
	public bool mAutoLevelingUp;
	int mAutoSpawn;
	/// <summary>
	/// Returned by the base stalk's FixedUpdate and fed back in next frame, forcing full processing
	/// and bounding box rebuilds.
	/// </summary>
	public bool mRequiresFullProcessing;

	public override bool IsFlora
	{
		get { return true; }
	}

	public override bool IsTargetable
	{
		// Dormant level-0 flora are hidden and so can't be targeted.
		get { return base.IsTargetable && mSpecies.Targetable && !IsHidden; }
	}

	public bool IsInfected
	{
		get { return mInfectedTime > 0; }
	}

	public float LevelGrowthDuration
	{
		get { return mSpecies.GetGrowthTime(mCurrentLevel); }
	}
	public int CurrentLevel
	{
		get { return mCurrentLevel; }
	}
	public float AgeProportion
	{
		// Used by GetArmourDamageMultiplier; reaches 1 once AgeFlora clamps mAge to the species
		// total at maturity.
		get { return mAge / mSpecies.mLevelTotalAge; }
	}
	public float LevelAgeProportion
	{
		get { return mCurrentLevelAge / mSpecies.GetLevelUpTime(mCurrentLevel); }
	}
	public bool IsMature
	{
		get { return mCurrentLevel == mMaxLevel; }
	}
	public bool IsDormant
	{
		get { return mDormantTimer != 0; }
	}
	public bool IsHidden
	{
		// A dormant flora that has grown at least one level stays visible.
		get { return mDormantTimer != 0 && CurrentLevel == 0; }
	}

#region INITIALISATION
	/// <summary>
	/// Binds the three script keywords to the static callbacks below.
	/// </summary>
	static public void InitialiseApp()
	{
		TTScript.AddKeywordDelegate("SpawnFlora", SpawnFloraCB);
		TTScript.AddKeywordDelegate("SpawnFloraArea", SpawnFloraAreaCB);
		TTScript.AddKeywordDelegate("SpawnPlayerFlora", SpawnPlayerFloraCB);
	}
	/// <summary>
	/// Places, registers and fully resets this flora for the given species; any fields a caller
	/// sets beforehand, other than mCustomLeafTypeName and mSpecies, are overwritten.
	/// </summary>
	public void Activate(string species, PlantFinder finder, Attributes attributes, Vector2 atPosition, float atAngle, Colony colony, Team team)
	{
		App.sFloraManager.GetSpecies(species, out mSpecies);
		if (mSpecies == null)
		{
			throw new Exception("Flora species not found: "+species);
		}

		// Registered before placement, so searches over mFloraList made later see this flora.
		App.sFloraManager.mFloraList.Add(this);
		if (mSpecies.Targetable)
		{
			App.sFloraManager.mTargetableFloraList.Add(this);
		}

		// Initial Position/Angle
		if (colony != null && (finder & PlantFinder.Colony) != 0)
		{
			// The colony picks both position and angle; atPosition and atAngle are ignored.
			colony.FindFloraGrowPositionAngle(this);
		}
		else if ((finder & PlantFinder.Snap) != 0)
		{
			mPosition = atPosition;
			// If the search fails, mPosition stays at atPosition and mGrowAngle keeps its previous
			// value.
			FindGrowPositionAngle(colony);
			// With the Angle flag the searched angle is kept; otherwise the caller's angle
			// replaces it and only the snapped position is used.
			mGrowAngle = (finder & PlantFinder.Angle) != 0 ? mGrowAngle : atAngle;
		}
		else
		{
			mPosition = atPosition;
			if ((finder & PlantFinder.Angle) != 0)
			{
				FindGrowAngle(mPosition, ref mGrowAngle, mSpecies.PlantedLength);
			}
			else
			{
				mGrowAngle = atAngle;
			}
		}

		TerraformEnergyRange = new Vector2(mSpecies.TerraformEnergyMin, mSpecies.TerraformEnergyMax);
		TerraformEnergyPowerRule = mSpecies.TerraformEnergyPowerRule;

		Mob prototype;
		// A custom name that matches a mob prototype becomes the spawned leaf type; otherwise it
		// is used purely as the leaf sprite and mLeafType stays unset.
		if (mCustomLeafTypeName != null)
		{
			App.sMobPrototypeManager.GetPrototype(mCustomLeafTypeName, out prototype, true);
			if (prototype != null)
			{
				mLeafType = (Entity)prototype;
				App.sSpriteManager.GetSpriteDef(mLeafType.Sprite, out mSpriteDef);
			}
			else
			{
				App.sSpriteManager.GetSpriteDef(mCustomLeafTypeName, out mSpriteDef);
			}
		}
		else if (mSpecies.LeafType != null)
		{
			mLeafType = mSpecies.LeafType;
			App.sSpriteManager.GetSpriteDef(mLeafType.Sprite, out mSpriteDef);
		}
		else
		{
			App.sSpriteManager.GetSpriteDef(mSpecies.mLeafTypeSpriteName, out mSpriteDef);
		}

		// Base activation runs after position is settled and before health, because health reads
		// mAttributes.energy set there.
		Activate(attributes, mPosition, colony, team);

		float healthDiff = mSpecies.HealthMax - mSpecies.HealthMin;
		// Energy shaped by a power curve picks health between the species minimum and maximum,
		// e.g. min 10, max 50, energy 0.5, power 2 gives 10 + 40 * 0.25 = 20.
		float healthAttrib = Mathf.Pow(mAttributes.energy, mSpecies.HealthPowerRule);			
		mHealthMax = mSpecies.HealthMin + healthDiff * healthAttrib;
		mHealth = mHealthMax;
		mHealthRegenRate = mSpecies.HealthRegenRate;

		mRootGrowing = false;
		mDormantTimer = 0;
		mCurrentLevel = 0;
		mMaxLevel = mSpecies.MaxLevel;
		mAge = 0;
		mCurrentLevelAge = 0;
		mAutoLevelUp = 0;
		mSpawnCount = 0;
		mSpawnTotalCount = 0;
		mAutoSpawn = 0;
		mInfectedTime = 0;
		mHeartbeatTime = App.sRandom.Range(mSpecies.HeartbeatTimeRange);
		// A random starting phase keeps neighbouring flora from beating in step.
		mHeartbeatTimer = mHeartbeatTime * App.sRandom.Randf();
		mHeartbeatAngularVelocity = 0;

		if (mSpecies.Spawner)
		{
			// First spawn half a rate further in
			float halfRate = mSpecies.GetSpawnRate(this, 0) / 2;
			// The first spawn lands between half and one full level-0 rate, e.g. a rate of 4 gives
			// a timer in 2 to 4.
			mSpawnTimer = halfRate + App.sRandom.Randf(halfRate);
			mSpawnMax = mSpecies.SoloSpawnMax;
		}
		else
		{
			mSpawnTimer = 0;
			mSpawnMax = 0;
		}

		mRootGrowing = false;

		// Rendering
		mSpriteInstance = mSpriteDef.CreateSpriteInstance();

		try
		{
			// An unknown branch type throws here; it is logged and mBaseStalk stays null, which
			// Render checks before drawing.
			mBaseStalk = new FloraBranch(mSpecies.BranchType);
		}
		catch (Exception)
		{
			Debug.Error("Branch type unknown: "+mSpecies.BranchType);
		}
		if (mBaseStalk != null)
		{
			// Stem length is random within the species range and growth is timed to level 0's
			// growth duration.
			mBaseStalk.Initialise(this, 0, App.sRandom.Range(mSpecies.BranchStemRange), mSpecies.BranchThickness, LevelGrowthDuration);
			((FloraBranch)mBaseStalk).AddLeaf(LevelGrowthDuration);
		}
		// Forces full processing on the first update so the new growth is simulated and bounded.
		mRequiresFullProcessing = true;
		mAutoLevelingUp = false;
	}
#endregion
		
	/// <summary>
	/// Unregisters the flora and drops references so it can be reactivated, as Rebuild does.
	/// </summary>
	protected override void OnTrash()
	{
		// Remove any spawns
		if (mSpawnedEntities != null && App.sGame.mState!=Game.States.ExitLevel)
		{
			// A copy is iterated so that calls altering mSpawnedEntities during FloraDied don't
			// break the enumeration.
			Entity[] entities = mSpawnedEntities.ToArray();
			foreach(Entity entity in entities)
			{
				entity.FloraDied(false);
			}
		}

		// Remove from lists
		base.OnTrash();
		App.sFloraManager.mFloraList.Remove(this);
		if (mSpecies.Targetable)
		{
			App.sFloraManager.mTargetableFloraList.Remove(this);
		}

		mLeafType = null;
		mCustomLeafTypeName = null;
		mHeadLeaf = null;
		mSpriteDef = null;
		mBaseStalk = null;
	}

#region UPDATE
	public override void EntityUpdate(float time)
	{
		// If mature, always regen bounding rectangle
		if (!IsMature || mRequiresFullProcessing)
		{
			mBoundingRegionDirty = true;
		}

		// Level Up first!
		if (mAutoLevelUp>0)
		{
			mAutoLevelingUp = true;
			int autoLevelUp = mAutoLevelUp;
			mAutoLevelUp = 0;
			while(autoLevelUp-- > 0)
			{
				AutoLevelUp();
			}
			if (mAutoSpawn != 0)
			{
				// Immediate spawns happen only after the auto level-ups, so they can use the
				// leaves those levels grew.
				SpawnEntityImmediate(mAutoSpawn);
				mAutoSpawn = 0;
			}
			mAutoLevelingUp = false;
		}

		// Infection time
		if (IsInfected)
		{
			mInfectedTime -= time;
		}

		// If Root Growing, don't do anything
		if (mRootGrowing){mRootGrowing=false;}
		else
		{
			// Processing
			bool requiresFullProcessing = (!IsMature || mRequiresFullProcessing || IsOnScreen() || mHealthMax!=Health);

			if (IsOnScreen())
			{
				if (!IsDormant || CurrentLevel > 0)
				{
					if (mHeartbeatTime > 0)
					{
						mHeartbeatTimer += time;
						// When the beat period elapses, the phase restarts at 0, so the blend
						// weight sin(phase) rises to 1 at PI/2 and falls back to 0 at PI.
						if (mHeartbeatTimer >= mHeartbeatTime)
						{
							mHeartbeatTimer -= (mHeartbeatTime);
							mHeartbeatAngularVelocity = 0;
						}
						// E.g. with HeartbeatFadeUpAcc 2 the phase reaches PI after about 1.57 s
						// and then holds, leaving the weight at 0 until the next beat.
						mHeartbeatAngularVelocity = Mathf.Min(mHeartbeatAngularVelocity + time * mSpecies.HeartbeatFadeUpAcc, Mathf.kPI);
						Color target = mSpecies.HeartbeatColour.GetColour(mTeamColours);

						// The blend toward the heartbeat colour is applied twice per update.
						for (int i=2; i-- != 0;)
						{
							mBaseStalk.mColour += (target - mBaseStalk.mColour) * Mathf.Sin(mHeartbeatAngularVelocity) * mSpecies.HeartbeatFadeUp;
						}
					}
				}
			}

			mRequiresFullProcessing = mBaseStalk.FixedUpdate(time, mGrowAngle, mPosition, requiresFullProcessing, IsDormant);

			if (!IsDormant)
			{
				if (!IsInfected)
				{
					if (!IsMature)
					{
						AgeFlora(time);
					}

					// Spawning only runs in play mode and while the lifetime total is unlimited
					// (SpawnTotal 0) or not yet reached.
					if (mSpecies.Spawner  && App.sGame.mDevExecutionState == Game.DevExecutionStates.Play && (mSpecies.SpawnTotal == 0 || (mSpawnTotalCount < mSpecies.SpawnTotal)))
					{
						mSpawnTimer -= time;
						// Overdue time turns into several spawn rounds, e.g. a timer at -5 with a
						// rate of 2 runs three rounds and ends at 1.
						while (mSpawnTimer < 0)
						{
							mSpawnTimer += mSpecies.GetSpawnRate(this, mCurrentLevel);
							int spawns = mSpecies.GetConcurrentSpawns(mCurrentLevel);
							while(spawns-- != 0)
							{
								TrySpawn();
							}
						}
					}
				}
				else
				{
					// Splatter some really random particles
					if (IsOnScreen() && App.sRandom.Rand(12)==0)
					{
						List<FloraLeaf> leaves = FindLeavesLiving();

						if (leaves.Count > 0)
						{
							FloraLeaf leaf = leaves[App.sRandom.Rand(leaves.Count)];

							int particles = 2 + App.sRandom.Rand(3);
							for (int i=0; i < particles; i++)
							{
								float angle = App.sRandom.Randf(Mathf.k2PI);
								float speed = 2 + App.sRandom.Randf(2);
								Vector2 velocity = new Vector2(Mathf.Sin(angle), -Mathf.Cos(angle)) * speed;
								// Infection particles always take their colours from the grey
								// team's palette, not this flora's team.
								int colour = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
								Color c = Team.Grey.mColours[colour];
									
								App.sParticleManager.AddParticle(Particle.ParticleType.SpotSmall, leaf.mStartPosition, velocity, c, c, 1);
							}
						}
					}
				}

				//damaged effect
				if (IsOnScreen() && HealthProportion < 0.45f && App.sGame.mPulse500)
				{
					List<FloraLeaf> leaves = FindLeaves();

					FloraLeaf leaf = leaves[App.sRandom.Rand(leaves.Count)];
					Vector3 damagePoint = (Vector3)leaf.mStartPosition; 
					float angle = leaf.mParent.mCurrentAngle;
					
					Color c = mSpecies.DamageColour.GetColour(mTeamColours);

					int particles = 2 + App.sRandom.Rand(2);
					for (int i=0; i < particles; i++)
					{
						float emitAngle = angle + App.sRandom.Range(-0.5f, 0.5f);
						float speed = 6 + App.sRandom.Randf(3);
						Vector2 velocity = new Vector2(Mathf.Sin(emitAngle), -Mathf.Cos(emitAngle)) * speed;
						App.sParticleManager.AddParticle(Particle.ParticleType.SpotSmall, (Vector2)damagePoint, velocity, c, c, 1);			
					}
				}
			}
			else
			{
				// Dormant
				if (mDormantTimer > 0)
				{
					mDormantTimer -= time;
					if (mDormantTimer < 0)
					{
						mDormantTimer = 0;
					}
				}
				else
				{
					// Colonised flora will awaken based upon Colony awakening
					if (mParentColony != null)
					{
						if (mParentColony.mEncounteredPlayer)
						{
							// Setting the timer to 0 wakes the flora this same update, so the
							// level-0 burst below fires at once.
							mDormantTimer = 0;
						}
					}
					else
					{
						// Uncolonised flora awaken based on proximity only
						float sqDist = (mPosition - App.sGame.mPlayerShip.mPosition).sqrMagnitude;
						// Squared distances are compared to avoid a square root.
						if (sqDist <= mSpecies.ActivationRange*mSpecies.ActivationRange)
						{
							// Wake Up!
							mDormantTimer = 0;
						}
					}
				}
				
				// Particles floating off a dormant flora
				if (CurrentLevel == 0 && IsOnScreen())
				{
					if (IsDormant)
					{
						// Just a wisp really
						if (App.sRandom.Rand(30) == 0)
						{
							int particles = 1 + App.sRandom.Rand(3);
							for(int i=0; i < particles; i++)
							{
								float emitAngle = mGrowAngle + App.sRandom.Range(-0.5f, 0.5f);
								float speed = 2 + App.sRandom.Randf(3);
								Vector2 velocity = new Vector2(Mathf.Sin(emitAngle), -Mathf.Cos(emitAngle)) * speed;
								int team = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
								Color c = mTeamColours[team];
								
								App.sParticleManager.AddParticle(Particle.ParticleType.CircleSmall, mPosition, velocity, c, c, 1);
							}
						}
					}
					else
					{
						// DO A RANDOM BURST FROM HEAD
						for (int i=0; i < 15; i++)
						{
							float emitAngle = mGrowAngle + App.sRandom.Range(-0.5f, 0.5f);
							float speed = 6 + App.sRandom.Randf(6);
							Vector2 velocity = new Vector2(Mathf.Sin(emitAngle), -Mathf.Cos(emitAngle)) * speed;
							int team = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
							Color c = mTeamColours[team];
							
							App.sParticleManager.AddParticle(Particle.ParticleType.SpotSmall, mPosition, velocity, c, c, 1);
						}
					}
				}

				// Waking any member flora reveals a hidden parent colony.
				if (!IsDormant && mParentColony != null && mParentColony.mHidden == true)
				{
					mParentColony.Unhide();
				}
			}
		}

		// Stats
		if (App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Flora)
		{
			// Colour-tagged debug lines showing species, parent species, leaf type, position,
			// level, health, attributes, dormancy and spawn state.
			StatRecordLine("~Cw~{0} ~Cm~({1}) ~Cg~{2}", mSpecies.mTypeName, mSpecies.mParent != null ? mSpecies.mParent.mTypeName : "", mLeafType != null ? mLeafType.mTypeName : mSpriteDef.mTypeName);
			StatRecord("~Cg~Position:~Cw~{0},{1} Angle:{2}", mPosition.x, mPosition.y, mGrowAngle);
			// The shown level is one-based and capped at the maximum level.
			StatRecordLine("~Cg~Lev:~Cw~{0}~Cg~/~Cw~{1} ~Cg~H:~Cw~{2,3:F0}~Cg~/~Cw~{3:F0} ~Cg~Regen:~Cw~{4:F2}", Mathf.Min(mCurrentLevel + 1, mMaxLevel), mMaxLevel, Health, mHealthMax, mHealthRegenRate);
			StatRecordLine("~Cg~En:~Cw~{0:F2} ~Cg~St:~Cw~{1:F2} ~Cg~Sp:~Cw~{2:F2}", mAttributes.energy, mAttributes.strength, mAttributes.speed);
			StatRecord("~Cg~Level Up:~Cw~{0:F2} {1}", mSpecies.GetLevelUpTime(mCurrentLevel) - mCurrentLevelAge, mRequiresFullProcessing?"Process":"");
			if (IsDormant)
			{
				if (mDormantTimer > 0)
				{
					StatRecordLine("~Cg~Dormant:~Cw~{0:F2}", mDormantTimer);
				}
				else
				{
					StatRecordLine("~Cg~Dormant:~Cw~Indefinite");
				}
			}
			else
			{
				StatRecordLine();
			}
			if (mSpecies.Spawner)
			{
				StatRecord("~Cg~Spawn Timer:~Cw~{0,2:F2}/{1,2:F2}", mSpawnTimer, mSpecies.GetSpawnRate(this, mCurrentLevel));
				if (mSpawnMax > 0)
				{
					StatRecord("~Cg~Max:~Cw~{0} ", mSpawnMax);
				}
				if (mSpecies.SpawnTotal > 0)
				{
					StatRecord("~Cg~Total:~Cw~{0}/{1}", mSpawnTotalCount, mSpecies.SpawnTotal);
				}
				StatRecordLine("");
			}
		}
	}

	public override void Render()
	{
		if (mBaseStalk != null)
		{
			mBaseStalk.Render();
		}
	}

	public override void RenderDebug()
	{
		base.RenderDebug();
	}

	/// <summary>
	/// Matches the species itself and, when inherited is true, each ancestor reached through
	/// mParent.
	/// </summary>
	public bool IsSpecies(QuickHash type, bool inherited=true)
	{
		if (mSpecies.mType == type)
		{
			return true;
		}

		// A lot quicker to not check inheritance really..
		if (inherited)
		{
			for (FloraSpecies parent = mSpecies.mParent; parent != null; parent = parent.mParent)
			{
				if (parent.mType == type)
				{
					return true;
				}
			}
		}
		return false;
	}
	public bool IsSpecies(string typeName, bool inherited=true)
	{
		QuickHash type = new QuickHash(typeName);
		return IsSpecies(type, inherited);
	}
	/// <summary>
	/// Adds time to total and level age, and raises the level by at most one per call once the
	/// level age strictly exceeds the level-up time; returns true when a level was gained.
	/// </summary>
	public bool AgeFlora(float time, bool quiet=false)
	{
		mAge += time;
		mCurrentLevelAge += time;

		float growthLevelUp = mSpecies.GetLevelUpTime(mCurrentLevel);
		if (mCurrentLevelAge > growthLevelUp)
		{
			mCurrentLevel++;
			if (!IsMature)
			{
				// Surplus time carries into the next level, e.g. a level-up time of 10 and a level
				// age of 10.5 leaves 0.5.
				mCurrentLevelAge-=growthLevelUp;
				if (mBaseStalk != null)
				{
					mBaseStalk.Expand(LevelGrowthDuration);
				}
			}
			else
			{
				// At maturity both ages are pinned to their full values so the proportions read
				// exactly 1.
				mAge = mSpecies.mLevelTotalAge;
				mCurrentLevelAge = mSpecies.GetLevelUpTime(mCurrentLevel);
			}

			OnLevelUp(quiet);
			return true;
		}

		return false;
	}

	void OnLevelUp(bool quiet)
	{
		// Quiet level-ups, such as those from AutoLevelUp, skip sound and particles, as does any
		// flora off screen.
		if (!quiet && IsOnScreen())
		{
			PlayLevelUpSound();
			int levelUpParticles = mSpecies.LevelUpParticles;
			if (levelUpParticles > 0)
			{
				List<FloraLeaf> leaves = FindLeaves();
				foreach (FloraLeaf leaf in leaves)
				{
					for(int i=0; i < levelUpParticles; i++)
					{
						float emitAngle = leaf.mParent.mCurrentAngle + App.sRandom.Range(-0.5f,0.5f);
						float speed = 4 + App.sRandom.Randf(4) + CurrentLevel;
						Vector2 velocity = new Vector2(Mathf.Sin(emitAngle), -Mathf.Cos(emitAngle)) * speed;
						int team = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
						Color c = mTeamColours[team];
						
						App.sParticleManager.AddParticle(Particle.ParticleType.CircleSmall, leaf.mStartPosition, velocity, c, c, 1);
					}
				}
			}
		}
	}

	public void SetAutoLevelUp(int level)
	{
		mAutoLevelUp = level;
	}
	
	/// <summary>
	/// Grows exactly one level instantly by simulating 1/60 s steps until AgeFlora reports a level
	/// gained.
	/// </summary>
	public void AutoLevelUp()	
	{
		AutoGrowRoot();

		if (!IsMature)
		{
			float time = 1.0f/60;
			do
			{
				time = 1.0f/60;
				// The stalk is forced into full processing and treated as awake for each simulated
				// step.
				mBaseStalk.FixedUpdate(time, mGrowAngle, mPosition, true, false);
			}while(!AgeFlora(time, true));

			if (IsMature)
			{
				// At maturity the branches are snapped to their final shape so the last partial
				// steps don't show.
				SnapToGrown();
			}

			RecalculateBoundingRegion();
		}
		else
		{
			// A mature flora only requests full processing so its shape and bounds are refreshed.
			mRequiresFullProcessing = true;
		}
	}
#endregion
	
#region LEVELING UP
	void PlayLevelUpSound()
	{
	}
#endregion
	
#region ROOT GROWTH
	void AutoGrowRoot()
	{
		// If still growing the up the age
		if (mRootGrowing)
		{
			mRootGrowing = false;
		}
	}
	/// <summary>
	/// Recreates the flora in place: state is captured, the flora is trashed and reactivated with
	/// PlantFinder.None so the old position and angle are reused, then previous levels are
	/// replayed.
	/// </summary>
	public void Rebuild()
	{
		int level = CurrentLevel;
		string species = mSpecies.mTypeName;
		Attributes attributes = mAttributes;
		Vector2 position = mPosition;
		float angle = mGrowAngle;
		Colony colony = mParentColony;
		Team team = Team;

		OnTrash();
		Activate(species, PlantFinder.None, attributes, position, angle, colony, team);
		while(level-- > 0)
		{
			AutoLevelUp();
		}
	}
	void SnapToGrown()
	{
		if (!mRootGrowing)
		{
			mBaseStalk.SnapToGrown();
		}
	}
#endregion

#region SPAWNING
	/// <summary>
	/// Links a spawned entity to this flora and counts it toward both the concurrent cap and the
	/// lifetime total.
	/// </summary>
	public void AddEntity(Entity entity)
	{
		if (mSpawnedEntities == null)
		{
			mSpawnedEntities = new List<Entity>();
		}
		mSpawnedEntities.Add(entity);
		entity.mParentFlora = this;
		mSpawnCount++;
		mSpawnTotalCount++;
	}
	/// <summary>
	/// Lowers only the concurrent count; the lifetime total is kept.
	/// </summary>
	public void RemoveEntity(Entity entity)
	{
		mSpawnedEntities.Remove(entity);
		entity.mParentFlora = null;
		mSpawnCount--;
	}
	void TrySpawn()
	{
		// A colony can veto spawning of the leaf type; flora outside any colony aren't restricted
		// this way.
		if ((mParentColony != null && mParentColony.CanSpawnType(mLeafType)) || mParentColony == null)
		{
			if (mSpawnMax == 0 || mSpawnCount < mSpawnMax)
			{
				switch (mSpecies.SpawnRule)
				{
					case SpawnRules.Dyson:
						SpawnEntity();
						break;
					
					case SpawnRules.Defense:
						// Defense spawners fire only at a live, targetable player ship on another
						// team whose squared distance to the clip box is within ActivationRange
						// squared.
						if (App.sGame.mPlayerShip.IsTargetable)
						{
							float sqAwakeDist = mSpecies.ActivationRange * mSpecies.ActivationRange;
							float awakeRange = Collision.SqDistPointAABB(App.sGame.mPlayerShip.mPosition, mClipRegion);
							if (awakeRange < sqAwakeDist
								&& App.sGame.mPlayerShip.IsAlive && App.sGame.mPlayerShip.Team!=Team)
							{
								SpawnEntity();
							}
						}
						break;
				}
			}
		}
	}
	/// <summary>
	/// Picks a leaf, places a new mob at it, then regrows or hides that leaf.
	/// </summary>
	void SpawnEntity()
	{
		// Find leaf
		List<FloraLeaf> leaves = FindLeavesLiving();
		List<FloraLeaf> leavesGrown = new List<FloraLeaf>(leaves.Count);

		if (leaves.Count == 0)
		{
			return;
		}
		
		foreach(FloraLeaf leaf in leaves)
		{
			if (leaf.HasFinishedGrowing)
			{
				leavesGrown.Add(leaf);
			}
		}
		// With no fully grown leaf, species that demand mature leaves skip this spawn; others use
		// any living leaf.
		if (leavesGrown.Count == 0)
		{
			if (mSpecies.SpawnMatureLeaf)
			{
				return;
			}
			leavesGrown.Add(leaves[App.sRandom.Rand(leaves.Count)]);
		}
	
		FloraLeaf leafPoint = leavesGrown[App.sRandom.Rand(leavesGrown.Count)];

		// Ensure it spawns in the line of sight (if a defense spawner)
		if (mSpecies.SpawnRule == SpawnRules.Defense)
		{
			// For defense spawns the leaf must see the player ship; failing leaves are dropped and
			// the last leaf left in the list is tried, giving up when only one remains.
			while (!DistanceField.LineOfSight(App.sGame.mPlayerShip.mPosition, leafPoint.mStartPosition))
			{
				// Find somewhere else to spawn from!!
				if (leaves.Count == 1)
				{
					// No where can spawn, ah well, pack it in for this cycle
					return;
				}
				leaves.Remove(leafPoint);
				leafPoint = leaves[leaves.Count - 1];
				
				if (mSpecies.SpawnMatureLeaf)
				{
					while (!leafPoint.HasFinishedGrowing)
					{
						// Find somewhere else to spawn from!!
						if (leaves.Count == 1)
						{
							// No where can spawn, ah well, pack it in for this cycle
							return;
						}
						leaves.Remove(leafPoint);
						leafPoint = leaves[leaves.Count - 1];
					}
				}
			}
		}
		
		Vector2 position = leafPoint.mStartPosition;
		float angle = mSpriteInstance.mSpriteDef.AttachmentAngle + leafPoint.mCurrentAngle;

		Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		Vector2 side = new Vector2(-dir.y, dir.x);
		// Subtracting the negated x offset moves forward along the leaf direction, scaled by leaf
		// growth, e.g. an attachment x of 2 on a half-grown leaf moves 1 unit.
		position -= dir*-mSpriteInstance.mAttachmentPoint.x * (leafPoint.mCurrentLength/leafPoint.mTargetLength);
		position -= side*mSpriteInstance.mAttachmentPoint.y * (leafPoint.mCurrentLength/leafPoint.mTargetLength);

		if (mSpecies.RespawnLeaf == true)
		{
			leafPoint.mCurrentLength = 0;
			// The leaf regrows over the remaining spawn time multiplied by the number of grown
			// leaves.
			float growthTime = mSpawnTimer * leavesGrown.Count;
			leafPoint.SetGrowthTime(growthTime);
		}
		else
		{
			leafPoint.Hide();
		}

		Entity mob = (Entity)App.sMobManager.Create((Mob)mLeafType);

		// Only vehicles get a facing angle and join an AI group: the colony's group for this leaf
		// type, or this flora's own lazily created group.
		bool useGrp = true;
		if (mob is Vehicle)
		{
			Vehicle vehicle = (Vehicle)mob;
			vehicle.Activate(mAttributes, position, angle, mParentColony, Team);
		}
		else
		{
			useGrp = false;
			mob.Activate(mAttributes, position, mParentColony, Team);
		}
		AddEntity(mob);

		// Add to flora spawning group
		if (useGrp)
		{
			AIGroup grp;
			if (mParentColony != null)
			{
				grp = mParentColony.GetGroup(mLeafType);
			}
			else
			{
				if (mSpawnedGroup == null)
				{
					mSpawnedGroup = new AIGroup();
				}
				grp = mSpawnedGroup;
			}
			grp.Add(mob);
		}

		if (IsOnScreen())
		{
			if (leafPoint.mParent!=null)
			{
				// The leaf's parent branch gets a random push pointing opposite to the leaf's
				// angle.
				leafPoint.mParent.AddForce(new Vector2(Mathf.Sin(leafPoint.mCurrentAngle + Mathf.kPI), -Mathf.Cos(leafPoint.mCurrentAngle + Mathf.kPI)) * App.sRandom.Randf(10), false);
			}

			int particles = App.sRandom.Range((int)mSpecies.SpawnParticleCountRange.x, (int)mSpecies.SpawnParticleCountRange.y);
			for (int i=0; i < particles; i++)
			{
				float particleAngle = App.sRandom.Randf(Mathf.k2PI);
				float speed = App.sRandom.Range(mSpecies.SpawnParticleVelocityRange);
				Vector2 direction = new Vector2(Mathf.Sin(particleAngle), -Mathf.Cos(particleAngle)) * speed;
				int team = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
				int team2 = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
				App.sParticleManager.AddParticle(Particle.ParticleType.Wing, mob.mPosition, direction, mTeamColours[team], mTeamColours[team2], 1);
			}
		}
	}
	/// <summary>
	/// Spawns count mobs at random living leaves with no cap, colony or line-of-sight checks, and
	/// leaves aren't hidden or regrown.
	/// </summary>
	void SpawnEntityImmediate(int count)
	{
		// Find leaf
		List<FloraLeaf> leaves = FindLeavesLiving();

		for (int i=0; i < count; i++)
		{		
			FloraLeaf leaf = leaves[App.sRandom.Rand(leaves.Count)];
			Vector2 position = leaf.mStartPosition;
			float angle = leaf.mCurrentAngle;

			Entity mob = (Entity)App.sMobManager.Create((Mob)mLeafType);
			
			bool useGrp = true;
			if(mob is Vehicle)
			{
				Vehicle vehicle = (Vehicle)mob;
				vehicle.Activate(mAttributes, position, angle, mParentColony, Team);
			}
			else
			{
				useGrp = false;
				mob.Activate(mAttributes, position, mParentColony, Team);
			}
			AddEntity(mob);
			if (useGrp)
			{
				AIGroup grp;
				if (mParentColony != null)
				{
					grp = mParentColony.GetGroup(mLeafType);
				}
				else
				{
					if (mSpawnedGroup == null)
					{
						mSpawnedGroup = new AIGroup();
					}
					grp = mSpawnedGroup;
				}
				grp.Add(mob);
			}
		}
	}
#endregion

#region POINT COLLECTOR
	/// <summary>
	/// Each call fills a new list by walking the stalk tree; 64 and 32 are only starting
	/// capacities.
	/// </summary>
	public List<FloraBranch> FindBranches()
	{
		List<FloraBranch> branches = new List<FloraBranch>(64);
		mBaseStalk.FindBranches(branches);
		return branches;
	}	
	public List<FloraLeaf> FindLeaves()
	{
		List<FloraLeaf> leaves = new List<FloraLeaf>(32);
		mBaseStalk.FindLeaves(leaves);
		return leaves;
	}
	public List<FloraLeaf> FindLeavesLiving()
	{
		List<FloraLeaf> leaves = new List<FloraLeaf>(32);
		mBaseStalk.FindLeavesLiving(leaves);
		return leaves;
	}
#endregion

#region DAMAGE AND DEATH
	/// <summary>
	/// Any hit wakes a dormant flora: a timer of 0.001 expires on its next countdown, where it is
	/// clamped to 0.
	/// </summary>
	public override bool AttackedBy(Entity other, float damage)
	{
		// Wake up!
		if (IsDormant)
		{
			mDormantTimer = 0.001f;
		}

		// Alter damage by armour
		damage *= GetArmourDamageMultiplier();
		
		// Stress the spawned
		if (mSpawnedEntities != null)
		{
			// Each spawned mob is told about the attacker.
			foreach (Entity mob in mSpawnedEntities)
			{
				mob.OnFloraAttacked(other);
			}
		}

		return base.AttackedBy(other, damage);
	}
	/// <summary>
	/// Interpolates damage taken from ArmourLowestLevel toward ArmourHighestLevel by age, e.g. 1
	/// and 0.5 with an age proportion of 0.5 and power 1 give 0.75.
	/// </summary>
	float GetArmourDamageMultiplier()
	{
		float armourRange = mSpecies.ArmourHighestLevel - mSpecies.ArmourLowestLevel;
		float armourRule = Mathf.Pow(AgeProportion, mSpecies.ArmourInterpolationPowerRule);
		return mSpecies.ArmourLowestLevel + armourRange * armourRule;
	}

	public override void Die(bool exploded=false, bool trash=true, bool quietly=false)
	{
		// Quiet deaths skip the growth particles and energy drop, and pass the flag on to the
		// spawns.
		if (!quietly)
		{
			DestroyGrowth();
			DropEnergy();
		}
		if (mSpawnedEntities != null)
		{
			Entity[] entities = mSpawnedEntities.ToArray();
			foreach(Entity entity in entities)
			{
				entity.FloraDied(quietly);
			}
		}
		base.Die(exploded, trash, quietly);
	}
	void DestroyGrowth()
	{
		List<FloraBranch> branches = FindBranches();
		float particles = mSpecies.DeathParticleStemCount;
		foreach (FloraBranch branch in branches)
		{
			Vector2 vector = branch.mEndPosition - branch.mStartPosition;
			// Particle count scales with how grown each branch is; the first branch in the list
			// uses DeathParticleStemCount and every later one DeathParticleBranchCount.
			for (int i=(int)(particles * branch.mCurrentLength/branch.mTargetLength); i-- != 0;)
			{
				float rotation = App.sRandom.Randf() * 2 * Mathf.kPI;
				Vector2 angle = new Vector2(Mathf.Sin(rotation), -Mathf.Cos(rotation)) * App.sRandom.Range(mSpecies.DeathParticleVelocityRange);
				Vector2 origin = branch.mStartPosition + vector * App.sRandom.Randf();
				int index = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
				int index2 = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
				App.sParticleManager.AddParticle(Particle.ParticleType.Wing, origin, angle, mTeamColours[index], mTeamColours[index2], 1);
			}
			particles = mSpecies.DeathParticleBranchCount;
		}
		
	}
#endregion

#region INFECTION
	/// <summary>
	/// Replaces any remaining infection time rather than adding to it.
	/// </summary>
	public void Infect(float time)
	{
		mInfectedTime = time;
	}
#endregion

#region CLIP REGION
	public override void RecalculateBoundingRegion()
	{
		// Extreme sentinels let the stalk's own extents replace them on the first comparison.
		float minX = 999999, maxX = -999999, minY = 999999, maxY = -999999;
		mBaseStalk.SetBoundingBox(ref minX, ref maxX, ref minY, ref maxY);
		mClipRegion.SetMinMax(minX-ClipBorder, maxX+ClipBorder, minY-ClipBorder, maxY+ClipBorder);
	}
#endregion

#region GROWTH FINDER
	/// <summary>
	/// Casts 16 rays from mPosition (PI/8 apart) across unit distance-field cells and moves to the
	/// nearest surface point from which FindGrowAngle finds an opening. Cells at or above Depth +
	/// 128 count as inside; from an inside start the ray seeks the first outside cell, and from an
	/// outside start the last cell before an inside one.
	/// </summary>
	public bool FindGrowPositionAngle(Colony colony, bool forgiving=true, int iterations=0)
	{
		// If the start lies in the colony spawn area, rays stop when they leave it.
		bool colonyInArea = colony != null ? colony.IsInColonyFloraSpawnArea(mPosition) : false;

		int depth = mSpecies.Depth + 128;
		float growthLength = FindPositionGrowthLength * (iterations + 1);
		float sqDist = 999999;
		Vector2 point = mPosition;
		float tryGrowAngle = 0;
		
		float angle = 0;
		float radStep = Mathf.kPI/8;
		float increment = 1;

		int ox = (int)mPosition.x * 512/512;
		int oy = (int)mPosition.y * 512/512;
		int startPoint = DistanceField.GetDFCoordsClamped(ox, oy);
		
		bool encounteredFree = true;
		do
		{
			// Angle 0 points toward negative y; angles turn toward positive x.
			Vector2 end = mPosition + new Vector2(Mathf.Sin(angle) , -Mathf.Cos(angle)) * growthLength;
			float x0 = mPosition.x, y0 = mPosition.y;
			float x1 = end.x, y1 = end.y;
			
			// Find signed deltas
			int x0Int = (int)(x0/increment), y0Int = (int)(y0/increment);
			int x1Int = (int)(x1/increment), y1Int = (int)(y1/increment);
			
			int xstep = (x0<x1) ? 1 : ((x0>x1) ? -1 : 0);
			int ystep = (y0<y1) ? 1 : ((y0>y1) ? -1 : 0);
			float xincr = increment * xstep;
			float yincr = increment * ystep;
			
			// Find nextxy and gradient co-efficients
			float xNextFrac = increment*x0Int;
			float yNextFrac = increment*y0Int;
			float xNext = xNextFrac + increment;
			// Grid traversal: xincrs and yincrs hold the ray fraction at which the next x or y
			// cell boundary is crossed, and the axis with the smaller fraction steps next.
			float xincrs = (x0>x1) ? (x0-xNextFrac) / Mathf.Abs(x1-x0) : (xNext-x0) / Mathf.Abs(x1-x0);
			float yNext = yNextFrac + increment;
			float yincrs = (y0>y1) ? (y0-yNextFrac) / Mathf.Abs(y1-y0) : (yNext-y0) / Mathf.Abs(y1-y0);
			
			// Scale increments for full coordinates space
			float xincrSlope = increment / Mathf.Abs(x1-x0);
			float yincrSlope = increment / Mathf.Abs(y1-y0);
			
			bool finalCollide = false;
			float dist2 = 0;
			int finalDist = 0;
			
			Vector2 iter = mPosition;
			Vector2 iter2 = iter;
			do
			{
				if (colonyInArea && !colony.IsInColonyFloraSpawnArea(iter))
				{
					break;
				}

				finalDist = DistanceField.GetDFCoordsClamped(x0Int, y0Int);
				if (startPoint >= depth)
				{
					if (finalDist < depth)
					{
						// Found close enough to exit, we're done!
						finalCollide = true;
						break;
					}
					
					// Count the squared distance
					Vector2 delta = mPosition - iter;
					dist2 = delta.sqrMagnitude;
					iter2 = iter;
				}
				else
				{
					dist2 = (mPosition - iter).sqrMagnitude;
					iter2 = iter;
					
					// CenterPoint is not within,
					// Check if this slot is within, i.e. our visual range
					if (finalDist >= depth)
					{
						// We can see something that's 'inside'
						finalCollide = true;
						break;
					}
				}
				
				if (xincrs <= yincrs)
				{
					if (x0Int == x1Int)
					{
						break;
					}
					xincrs += xincrSlope;
					iter.x += xincr;
					x0Int += xstep;
				}
				else
				{
					if (y0Int == y1Int)
					{
						break;
					}
					yincrs += yincrSlope;
					iter.y += yincr;
					y0Int += ystep;
				}
				
				// Once this ray is no closer than the best candidate, marching further can't
				// improve it.
				if (dist2 >= sqDist)
				{
					break;
				}
			}while(true);
			
			if (finalCollide)
			{
				if (dist2 < sqDist)
				{
					if((colony == null) || colony.IsInColonyFloraSpawnArea(iter2))
					{
						encounteredFree = true;
						// In strict mode (forgiving false) the angle search returns false when
						// walls surround the point or no clear line is found, so the candidate is
						// rejected.
						bool found = FindGrowAngle(iter2, ref tryGrowAngle, mSpecies.PlantedLength, forgiving ? 0 : -1);
						if (found)
						{
							sqDist = dist2;
							point = iter2;
						}
					}
				}
			}
			
			angle += radStep;
		}while (angle < Mathf.k2PI && sqDist > 0);
		
		// Nothing found: passes 1 and 2 retry with the colony and longer rays, passes 3 and 4
		// retry without it, then the search fails, giving lengths 32, 64, 96, 128 and 160.
		if (sqDist == 999999)
		{
			if (!forgiving && encounteredFree!=false)
			{
				return false;
			}
			if (iterations >= 4)
			{
				return false;
			}
			iterations++;
			if (iterations < 3)
			{
				return FindGrowPositionAngle(colony, forgiving, iterations);
			}
			return FindGrowPositionAngle(null, forgiving, iterations);
		}
		mPosition = point;
		mGrowAngle = tryGrowAngle;
		return true;
	}
	public enum FindAngleStages
	{
		AnyOpening,
		Opening,
		ReverseOpening,
		Closing,
		ReverseClosing,
	};
	/// <summary>
	/// Sweeps short rays in PI/16 steps to find a window of angles clear of walls, then picks an
	/// angle inside it whose full-length line is clear, shortening the line as needed; iterations
	/// of -1 means strict mode.
	/// </summary>
	public bool FindGrowAngle(Vector2 position, ref float growAngle, float length, int iterations=0)
	{
		float? openAngle = null, closeAngle = null;
		float angle = 0;
		float stepAngle = Mathf.kPI/16;
		float increment = 1;
		bool full = false;

		int ox = (int)position.x * 512/512;
		int oy = (int)position.y * 512/512;
		int startPoint = DistanceField.GetDFCoordsClamped(ox, oy);

		FindAngleStages stage = FindAngleStages.AnyOpening;

		do
		{
			Vector2 end = position + new Vector2(Mathf.Sin(angle) , -Mathf.Cos(angle)) * FindAngleGrowthLength;
			float x0 = position.x, y0 = position.y;
			float x1 = end.x, y1 = end.y;
			
			// Find signed deltas
			int x0Int = (int)(x0/increment), y0Int = (int)(y0/increment);
			int x1Int = (int)(x1/increment), y1Int = (int)(y1/increment);
			
			int xstep = (x0<x1) ? 1 : ((x0>x1) ? -1 : 0);
			int ystep = (y0<y1) ? 1 : ((y0>y1) ? -1 : 0);
			float xincr = increment * xstep;
			float yincr = increment * ystep;
			
			// Find nextxy and gradient co-efficients
			float xNextFrac = increment*x0Int;
			float yNextFrac = increment*y0Int;
			float xNext = xNextFrac + increment;
			float xincrs = (x0>x1) ? (x0-xNextFrac) / Mathf.Abs(x1-x0) : (xNext-x0) / Mathf.Abs(x1-x0);
			float yNext = yNextFrac + increment;
			float yincrs = (y0>y1) ? (y0-yNextFrac) / Mathf.Abs(y1-y0) : (yNext-y0) / Mathf.Abs(y1-y0);
			
			// Scale increments for full coordinates space
			float xincrSlope = increment / Mathf.Abs(x1-x0);
			float yincrSlope = increment / Mathf.Abs(y1-y0);
			
			bool finalCollide = false;
			int finalDist = 0;
			
			int depth = 0;
			do
			{
				finalDist = DistanceField.GetDFCoordsClamped(x0Int, y0Int);
				// A ray is blocked if it enters a cell above 128 that is deeper than the start
				// cell, ends in a cell above 128, or crosses more than three such cells.
				if (finalDist > 128)
				{
					if (finalDist > startPoint)
					{
						finalCollide = true;
						break;
					}
					depth++;
				}

				if (xincrs <= yincrs)
				{
					if (x0Int == x1Int){break;}
					xincrs += xincrSlope;
					x0Int += xstep;
				}
				else
				{
					if (y0Int == y1Int){break;}
					yincrs += yincrSlope;
					y0Int += ystep;
				}
			}while(true);
			if(finalDist > 128 || depth > 3f)
			{
				finalCollide = true;
			}

			switch (stage)
			{
				case FindAngleStages.AnyOpening:
				{
					if (finalCollide)
					{
						stage = FindAngleStages.Opening;
					}
					else
					{
						stage = FindAngleStages.ReverseOpening;
						stepAngle = -stepAngle;
					}
					break;
				}
				case FindAngleStages.Opening:
				{
					if (!finalCollide)
					{
						openAngle = angle;
						stage = FindAngleStages.Closing;
					}
					else if (angle + stepAngle >= Mathf.k2PI)
					{
						// Every direction blocked: the whole circle is used and marked full, which
						// strict mode rejects.
						openAngle = 0;
						closeAngle = Mathf.k2PI;
						full = true;
					}
					break;
				}
				case FindAngleStages.Closing:
				{
					if (finalCollide)
					{
						closeAngle = angle;
					}
					else  if (angle + stepAngle >= Mathf.k2PI)
					{
						closeAngle = Mathf.k2PI;
					}
					break;
				}

				case FindAngleStages.ReverseOpening:
				{
					if (finalCollide)
					{
						openAngle = angle;
						stage = FindAngleStages.Closing;
						stepAngle = -stepAngle;
						angle = stepAngle;
					}
					else if (angle + stepAngle <= -Mathf.k2PI)
					{
						// A backward sweep that never meets a wall means the point is open all
						// round.
						openAngle = 0;
						closeAngle = Mathf.k2PI;
					}
					break;
				}
			}
			angle += stepAngle;
		}while (!openAngle.HasValue || !closeAngle.HasValue);
		
		if (full && iterations == -1)
		{
			return false;
		}
		
		// StalkAngleVariation is the usable share of the window, trimmed equally from both ends,
		// e.g. window 0 to PI with variation 0.5 leaves PI/4 to 3PI/4, and variation 0 leaves only
		// the middle angle.
		float angleVariation = (closeAngle.Value - openAngle.Value) * (1 - mSpecies.StalkAngleVariation) / 2;
		if (openAngle.Value == 0 && closeAngle.Value == Mathf.k2PI)
		{
			angleVariation = 0;
		}

		int stepDown = 0;
		int withinLOS = 0;
		
		float pickableOpen = openAngle.Value + angleVariation;
		float pickableClose = closeAngle.Value - angleVariation;
		
		do
		{
			float pickAngle = App.sRandom.Range(pickableOpen, pickableClose);
			Vector2 end = position + new Vector2(Mathf.Sin(pickAngle), -Mathf.Cos(pickAngle)) * length;
			if (DistanceField.LineOfSightClipped(position, end))
			{
				growAngle = pickAngle;
				if (growAngle < 0)
				{
					growAngle += Mathf.k2PI;
				}
				return true;
			}
			// Up to ten extra random picks are tried at the current length, but only when the
			// window has width, since with zero variation every pick is the same angle.
			if (withinLOS++ < 10)
			{
				if (mSpecies.StalkAngleVariation != 0)
				{
					continue;
				}
			}
			if (iterations == -1)
			{
				return false;
			}
			stepDown++;
			// Each failure after that shortens the required line by a quarter, up to eight times.
			length *= .75f;
		}while(stepDown < 8);
		
		// If no clear line is found, a random window angle is returned anyway and the result is
		// still true.
		growAngle = App.sRandom.Range(pickableOpen, pickableClose);
		if (growAngle < 0)
		{
			growAngle += Mathf.k2PI;
		}
		return true;
	}
	/// <summary>
	/// Tries up to 8 rounds of 20 random points in the rectangle, accepting one that is shallow in
	/// the distance field, passes the position search, is allowed by colony rules and is spaced
	/// from every registered flora; required spacing shrinks by a quarter each round.
	/// </summary>
	public bool AreaFindGrowPositionAngle(Vector2 position, Vector2 size, int floraCount, bool allowColony)
	{
		float spacingF = 1;
		int iterations = 0;

		do
		{
			float minSpacing = Mathf.Max(size.x, size.y);
			// Base spacing shares the larger side among the flora plus four, e.g. a 32 by 32 area
			// for 4 flora gives 4, raised to this species' PlantedArea if that is larger.
			minSpacing /= (floraCount + 4);

			// Ensure it is never TOO small
			minSpacing = Mathf.Max(minSpacing, mSpecies.PlantedArea);
			
			int tries = 20;
			while (tries-- > 0)
			{
				mPosition = new Vector2(position.x + App.sRandom.Range(-size.x / 2, size.x / 2), position.y + App.sRandom.Range(-size.y / 2, size.y / 2));
				if (DistanceField.GetPoint(mPosition) < 140)
				{
					// The position search turns forgiving from the fourth round on.
					if(FindGrowPositionAngle(null, iterations >= 3))
					{
						if (allowColony || Colony.GetColony(mPosition) == null)
						{
							bool foundSpacing = true;
							foreach (Flora f in App.sFloraManager.mFloraList)
							{
								float xDiff = mPosition.x - f.mPosition.x;
								float yDiff = mPosition.y - f.mPosition.y;
								float dist2 = xDiff * xDiff + yDiff * yDiff;
								// The larger of the base spacing and the other flora's PlantedArea
								// applies, scaled by the round's factor and squared.
								float spacing = Mathf.Max(minSpacing, f.mSpecies.PlantedArea);
								float reqdSpacing2 = spacing * spacingF;
								reqdSpacing2 = reqdSpacing2 * reqdSpacing2;
								if (dist2 < reqdSpacing2)
								{
									foundSpacing = false;
									break;
								}
							}
							
							if (foundSpacing)
							{
								return true;
							}
						}
					}
				}
			}
			iterations++;
			spacingF *= 3/4f;
		}while(iterations < 8);
		return false;
	}
#endregion

#region CREATE IN SCRIPT
	static void SpawnFloraCB(string[] parameters)
	{
		SpawnFlora(parameters);
	}
	/// <summary>
	/// Builds one flora from keyword and value pairs; each keyword consumes the values after it, so
	/// a missing value indexes past the array and throws.
	/// </summary>
	public static void SpawnFlora(string[] parameters, bool checkColonised=true)
	{
		string type = "Default";
		int level = 0;
		Vector2 position = new Vector2(256, 256);
		// By default the colony places the flora; a Position turns that off, and NoSnap or Angle
		// remove snapping or angle search.
		PlantFinder finder = PlantFinder.Colony|PlantFinder.Snap|PlantFinder.Angle;
		float angle = 0;
		Team team = null;
		Attributes attributes = new Attributes(0.5f, 0.5f, 0.5f);
		bool defaultAttrib = true;
		Colony colony = null;
		int maxSpawn = 0;
		bool maxSpawnSpecified = false;
		int leafMax = 0;
		bool leafMaxSpecified = false;
		int spawn = 0;
		bool spawnSpecified = false;
		float dormant = 0;

		float initialiseEnergy = -1;
		
		string leafType = null;
		// Positions are clamped into 4 to 508 on both axes.
		Vector2 limits = new Vector2(4, 508);

		for (int i=0; i < parameters.Length; i++)
		{
			string s = parameters[i];
			if (string.Compare(s, "Type", true) == 0)
			{
				type = parameters[++i];
			}
			else if (string.Compare(s, "Level", true) == 0)
			{
				int.TryParse(parameters[++i], out level);
			}
			else if (string.Compare(s, "Position", true) == 0)
			{
				float.TryParse(parameters[++i], out position.x);
				float.TryParse(parameters[++i], out position.y);
				finder &= ~PlantFinder.Colony;
				position.x = Mathf.Clamp(position.x, limits.x, limits.y);
				position.y = Mathf.Clamp(position.y, limits.x, limits.y);
			}
			else if (string.Compare(s, "NoSnap", true) == 0)
			{
				finder &= ~PlantFinder.Snap;
			}
			else if (string.Compare(s, "Angle", true) == 0)
			{
				float.TryParse(parameters[++i], out angle);
				// Script angles are given in degrees and converted to radians.
				angle *= Mathf.kDegToRad;
				finder &= ~PlantFinder.Angle;
			}
			else if (string.Compare(s, "Team", true) == 0)
			{
				team = Team.GetTeam(parameters[++i]);
			}
			else if (string.Compare(s, "Attributes", true) == 0)
			{
				float.TryParse(parameters[++i], out attributes.energy);
				float.TryParse(parameters[++i], out attributes.strength);
				float.TryParse(parameters[++i], out attributes.speed);
				defaultAttrib = false;
			}
			else if (string.Compare(s, "Colony", true) == 0)
			{
				colony = Colony.GetColony(parameters[++i]);
			}
			else if (string.Compare(s, "SpawnMax", true) == 0)
			{
				int.TryParse(parameters[++i], out maxSpawn);
				maxSpawnSpecified = true;
			}
			else if (string.Compare(s, "LevelMax", true) == 0)
			{
				int.TryParse(parameters[++i], out leafMax);
				leafMaxSpecified = true;
			}
			else if (string.Compare(s, "Spawn", true) == 0)
			{
				int.TryParse(parameters[++i], out spawn);
				spawnSpecified = true;
			}
			else if (string.Compare(s, "Dormant", true) == 0)
			{
				float.TryParse(parameters[++i], out dormant);
			}
			else if (string.Compare(s, "TerraformEnergy", true) == 0)
			{
				float.TryParse(parameters[++i], out initialiseEnergy);
			}
			else if (string.Compare(s, "LeafType", true) == 0)
			{
				leafType = parameters[++i];
			}
			else
			{
				throw new Exception("Unknown Parameter:"+s);
			}
		}
		
		// Without a Position, a Colony is required.
		if (colony == null && (finder & PlantFinder.Colony) != 0)
		{
			throw new Exception("Missing Position parameter or Colony not specified");
		}			
		// With neither team nor colony, the colony at the position is used; failing that, explicit
		// attributes are required and the grey team is used.
		if (team == null && colony == null)
		{
			colony = Colony.GetColony(position);
			if (colony == null)
			{
				if (defaultAttrib)
				{
					throw new Exception("Missing Attributes parameter, or Colony error");
				}
				team = Team.Grey;
			}
		}
		
		if (checkColonised && colony != null)
		{
			// In a colonised colony, targetable species are handed to the colony and not created,
			// while others join the player team.
			if (colony.mColonised)
			{
				FloraSpecies species;
				App.sFloraManager.GetSpecies(type, out species);
				if (species == null)
				{
					throw new Exception("Unknown species:"+type);
				}
				if (species.Targetable)
				{
					colony.NotifyPreColoniseFlora(species);
					return;
				}
				team = Team.Player;
			}
		}
		
		Flora flora = (Flora)App.sMobManager.Create("Flora");
		if (leafType != null)
		{
			// Set before Activate, which reads it to choose the leaf type.
			flora.mCustomLeafTypeName = leafType;
		}
		if (colony != null)
		{
			if (defaultAttrib)
			{
				attributes = colony.mAttributes;
			}
			if ((finder & PlantFinder.Colony) != 0)
			{
				// A colony-placed flora gets its spot from the colony, so snapping is dropped.
				finder &= ~PlantFinder.Snap; // No snapping required
			}
		}
		flora.Activate(type, finder, attributes, position, angle, colony, team);
		
		// Auto growth
		if (spawnSpecified && level == 0 )
		{
			level = 1;
		}
		// While the colony's vortex is unlocked, auto growth and spawns are cancelled.
		if (colony != null && colony.mVortex != null && !colony.mVortex.IsLocked)
		{
			// TOO early!
			spawnSpecified = false;
			level = 0;
		}
		// These overrides come after Activate because Activate resets the level queue, spawn cap,
		// max level and dormancy.
		flora.SetAutoLevelUp(level);
		
		if (maxSpawnSpecified)
		{
			flora.mSpawnMax = maxSpawn;
		}
		else if (colony != null)
		{
			// Inside a colony, without an explicit SpawnMax, the species' solo cap is cleared.
			flora.mSpawnMax = 0; // Interfere with colony setting!
		}
		if (leafMaxSpecified)
		{
			flora.mMaxLevel = leafMax;
		}
		if (spawnSpecified)
		{
			flora.mAutoSpawn = spawn;
		}
		if (dormant != 0)
		{
			flora.mDormantTimer = dormant;
		}
		if (initialiseEnergy >= 0)
		{
			flora.mTerraformEnergy = initialiseEnergy;
		}
	}
	/// <summary>
	/// Scatters Amount flora of one species in a rectangle with attributes drawn between the given
	/// minimum and maximum; failing to place any one throws.
	/// </summary>
	static void SpawnFloraAreaCB(string[] parameters)
	{
		// Params
		string type = null;
		Vector2 position = new Vector2(256, 256);
		Vector2 size = new Vector2(FindPositionGrowthLength, FindPositionGrowthLength);
		int amount = 0;
		bool allowColony = false;
		// The default of -1 leaves area flora dormant until woken.
		float dormant = -1;
		
		Team team = Team.Grey;
		
		Attributes attributeMin = new Attributes(.25f, .25f, .25f);
		Attributes attributeMax = new Attributes(.5f, .5f, .5f);
		
		for (int i=0; i < parameters.Length; i++)
		{
			string s = parameters[i];
			if (string.Compare(s, "Type", true) == 0)
			{
				type = parameters[++i];
			}
			else if (string.Compare(s, "Position", true) == 0)
			{
				float.TryParse(parameters[++i], out position.x);
				float.TryParse(parameters[++i], out position.y);
			}
			else if (string.Compare(s, "Size", true) == 0)
			{
				float.TryParse(parameters[++i], out size.x);
				float.TryParse(parameters[++i], out size.y);
			}
			else if (string.Compare(s, "Amount", true) == 0)
			{
				int.TryParse(parameters[++i], out amount);
			}
			else if (string.Compare(s, "AllowColony", true) == 0)
			{
				bool.TryParse(parameters[++i], out allowColony);
			}
			else if (string.Compare(s, "Dormant", true) == 0)
			{
				float.TryParse(parameters[++i], out dormant);
			}
			else if (string.Compare(s, "AttributesMin", true) == 0)
			{
				float.TryParse(parameters[++i], out attributeMin.energy);
				float.TryParse(parameters[++i], out attributeMin.strength);
				float.TryParse(parameters[++i], out attributeMin.speed);
			}
			else if (string.Compare(s, "AttributesMax", true) == 0)
			{
				float.TryParse(parameters[++i], out attributeMax.energy);
				float.TryParse(parameters[++i], out attributeMax.strength);
				float.TryParse(parameters[++i], out attributeMax.speed);
			}
			else if (string.Compare(s, "Team", true) == 0)
			{
				team = Team.GetTeam(parameters[++i]);
			}
			else
			{
				throw new Exception("Unknown Parameter:"+s);
			}
		}
		
		if (type == null)
		{
			throw new Exception("No type provided");
		}
		
		for (int i=0; i < amount; i++)
		{
			Flora flora = (Flora)App.sMobManager.Create("Flora");
			// The species is set before the area search, which reads PlantedArea and Depth;
			// Activate hasn't run, so this flora isn't yet in mFloraList for the spacing test.
			App.sFloraManager.GetSpecies(type, out flora.mSpecies);
			
			if (!flora.AreaFindGrowPositionAngle(position, size, amount, allowColony))
			{
				flora.Trash();
				throw new Exception("Insufficient room for flora");
			}
			Attributes attributes = new Attributes(
			    attributeMin.energy + App.sRandom.Randf(attributeMax.energy-attributeMin.energy),
			    attributeMin.strength + App.sRandom.Randf(attributeMax.strength-attributeMin.strength),
			    attributeMin.speed + App.sRandom.Randf(attributeMax.speed-attributeMin.speed));

			Colony newColony = Colony.GetColony(flora.mPosition);
			// PlantFinder.None keeps the found position and angle; a colony at that spot supplies
			// the team.
			flora.Activate(type, PlantFinder.None, attributes, flora.mPosition, flora.mGrowAngle, newColony, newColony != null ? newColony.mTeam : team);
			// Written after Activate, which clears the dormancy timer.
			flora.mDormantTimer = dormant;
		}
	}
	/// <summary>
	/// Finds the Colony keyword and passes the whole parameter list to that colony; without it, or
	/// with an unknown colony, it throws.
	/// </summary>
	static void SpawnPlayerFloraCB(string[] parameters)
	{
		for (int i=0; i < parameters.Length; i++)
		{
			string s = parameters[i];
			if (string.Compare(s, "Colony", true) == 0)
			{
				Colony colony = Colony.GetColony(parameters[++i]);
				
				if (colony == null)
				{
					throw new Exception("Unknown colony:"+parameters[i]);
				}
				
				colony.AddPlayerFloraSpawn(parameters);
				return;
			}
		}
		throw new Exception("No colony provided");
	}
#endregion
}
