/*
 * Collectable items that wait in the level until the player ship overlaps them, then act according
 * to PickupType. EntityUpdate runs in two phases split by mCollected: uncollected pickups test for
 * overlap each frame, and armed bombs count mTime down, playing warning and lead-in sounds before
 * exploding. Timed power-ups are handed to the player ship, while health and data cans are trashed
 * at once. Data cans are also spawned from level script through the SpawnDataCan keyword
 * registered by InitialiseApp. Their static counters are reset by InitialiseLevel and mirrored
 * into script parameters.
 */
using System;
using ZalsaLix;
using SP = Sce.PlayStation.Core;
using TT = Tuna.TTUtils;
using TTMath = Tuna.TTMathf;
using TTDebug = Tuna.TTDebug;
using Tuna;
using Sce.PlayStation.Core.Environment;

public class Pickup : Vehicle
{
	public enum PickupTypes
	{
		Unknown,
		Health,
		Invulnerability,
		Bomb,
		StasisBomb,
		Invisibility,

		SuperShot,

		DataCan,
	};

	public PickupTypes PickupType { get; set; }
	public float PickupTimer { get; set; }
	public float PickupValue { get; set; }
	public string PickupOverlay { get; set; }
	public float PickupEffectTimer { get; set; }

	/// <summary>
	/// Shared by every pickup and reset per level; both are copied into script parameters whenever
	/// they change.
	/// </summary>
	public static int sInitialDataCannisterCount = 0;
	public static int sCollectedDataCannisterCount = 0;

	public string SfxCollected { get; set; }
	public string SfxWarning { get; set; }
	public string SfxExpired { get; set; }
	public string SfxLeadIn { get; set; }

	/// <summary>
	/// Once true, EntityUpdate stops testing for overlap and runs the countdown branch instead.
	/// </summary>
	private bool mCollected = false;

	/// <summary>
	/// Held so the looping warning can be stopped on expiry or when the pickup is trashed.
	/// </summary>
	private SoundVoice mSfxLoopingWarning = null;
	/// <summary>
	/// Keeps the lead-in sound to a single play; cleared again on collection.
	/// </summary>
	private bool mLeadInSfx = false;

	/// <summary>
	/// Remaining countdown, set from PickupTimer on collection and reduced by each update's time.
	/// </summary>
	public float mTime;

	public float LeadInTimer { get; set; }

	public override bool IsPickup
	{
		get { return true; }
	}

	public override bool IsTargetable
	{
		get { return false; }
	}

	public string DataCanID
	{
		get;
		set;
	}

	/// <summary>
	/// Copies only configured settings onto mob, which must be a Pickup or the cast throws; runtime
	/// state such as mCollected, mTime and DataCanID is not copied.
	/// </summary>
	public override void CloneConfiguration(Mob mob)
	{
		base.CloneConfiguration(mob);

		Pickup pickup = (Pickup)mob;

		pickup.PickupType = PickupType;
		pickup.PickupTimer = PickupTimer;
		pickup.PickupValue = PickupValue;
		pickup.PickupOverlay = PickupOverlay;
		pickup.PickupEffectTimer = PickupEffectTimer;
		pickup.SfxCollected = SfxCollected;
		pickup.SfxWarning = SfxWarning;
		pickup.SfxExpired = SfxExpired;
		pickup.SfxLeadIn = SfxLeadIn;
		pickup.LeadInTimer = LeadInTimer;
	}

	/// <summary>
	/// Lets script lines using the SpawnDataCan keyword call SpawnDataCanCB.
	/// </summary>
	public static void InitialiseApp()
	{
		TTScript.AddKeywordDelegate("SpawnDataCan", SpawnDataCanCB);
	}

	/// <summary>
	/// Must run before a level's scripts spawn data cans, otherwise counts carry over from the
	/// previous level.
	/// </summary>
	public static void InitialiseLevel()
	{
		sInitialDataCannisterCount = 0;
		sCollectedDataCannisterCount = 0;

		TTScript.Set("Param.InitialDataCannisterCount", sInitialDataCannisterCount);
		TTScript.Set("Param.CollectedDataCannisterCount", sCollectedDataCannisterCount);
	}

	/// <summary>
	/// The passed attributes and team are replaced by fixed attributes and the "Pickups" team; a
	/// position in scenery is only logged and activation continues.
	/// </summary>
	public override void Activate(Attributes attributes, Vector2 atPosition, Colony colony, Team team)
	{
		attributes = new Attributes(1, 1, 1);
		team = global::Team.GetTeam("Pickups");

		if (DistanceField.IsInScenery(atPosition, 0f))
		{
			TTDebug.Error("Pickup in scenery:" + mTypeName + " " + atPosition.x + "," + atPosition.y);
		}

		base.Activate(attributes, atPosition, colony, team);

		// Disable behaviour until collected; a recycled pickup is uncollected and shown again.
		mBehaviourEnabled = false;
		mCollected = false;
		IsRenderable = true;
	}


	/// <summary>
	/// Stops the looping warning so it does not keep playing after the pickup is gone.
	/// </summary>
	protected override void OnTrash()
	{
		if (mSfxLoopingWarning != null)
		{
			mSfxLoopingWarning.Stop();
			mSfxLoopingWarning = null;
		}

		base.OnTrash();
	}

	public override void EntityUpdate(float time)
	{
		base.EntityUpdate(time);

		bool trash = false;

		// The overlap test compares squared distance with the sum of squared radii: radii 3 and 4
		// give 9 + 16 = 25, so the ship must be closer than 5 units, and a dead ship never
		// collects.
		if (!mCollected)
		{
			// Check for collision with player.
			if ((App.sGame.mPlayerShip.mPosition - mPosition).sqrMagnitude <
					(mRadius * mRadius) + (App.sGame.mPlayerShip.mRadius * App.sGame.mPlayerShip.mRadius) &&
					App.sGame.mPlayerShip.IsAlive)
			{
				// failedToCollect skips the script hook, messages and sound and leaves the pickup
				// in place; autoCollect is cleared only for data cans, which skip the first-pickup
				// message.
				bool failedToCollect = false;
				bool autoCollect = true;

				mLeadInSfx = false;

				switch (PickupType)
				{
					case PickupTypes.Health:
						// At full health nothing happens, so the pickup stays and is tried again
						// on every frame the ship overlaps it.
						if (App.sGame.mPlayerShip.HealthProportion < 1.0f)
						{
							App.sGame.mPlayerShip.HealthModify(PickupValue, true);
							App.sParticleManager.AddParticleBurstSmall(mPosition, Team, IsOnScreen(false));
							trash = true;
						}
						else
						{
							failedToCollect = true;
						}
						break;

					case PickupTypes.Bomb:
						// Arming a bomb enables behaviour, starts the countdown and switches the
						// Timer layer to Normal mode, reprocessing the sprite before the ring and
						// body are recoloured.
						mCollected = true;
						mBehaviourEnabled = true;
						mTime = PickupTimer;

						SpriteInstance.RawLayer timerLayer = mSpriteInstance.GetRawLayer("Timer");
						timerLayer.mMode = SpriteDef.LayerModes.Normal;
						mSpriteDef.ProcessSpriteInstance(mSpriteInstance, mAttributes, mTeamColours);

						SpriteInstance.RawElement rawRing = mSpriteInstance.GetRawLayerElement("Ring", "Ring_1");
						rawRing.mColour1 = Color.red;
						rawRing.mColour2 = Color.red;

						SpriteInstance.RawElement rawBody = mSpriteInstance.GetRawLayerElement("Body", "Body_1");
						rawBody.mColour1 = Color.yellow;
						rawBody.mColour2 = Color.yellow;
						break;

					case PickupTypes.StasisBomb:
						// Armed exactly like Bomb; the two differ only at expiry.
						mCollected = true;
						mBehaviourEnabled = true;
						mTime = PickupTimer;

						timerLayer = mSpriteInstance.GetRawLayer("Timer");
						timerLayer.mMode = SpriteDef.LayerModes.Normal;
						mSpriteDef.ProcessSpriteInstance(mSpriteInstance, mAttributes, mTeamColours);

						rawRing = mSpriteInstance.GetRawLayerElement("Ring", "Ring_1");
						rawRing.mColour1 = Color.red;
						rawRing.mColour2 = Color.red;

						rawBody = mSpriteInstance.GetRawLayerElement("Body", "Body_1");
						rawBody.mColour1 = Color.yellow;
						rawBody.mColour2 = Color.yellow;
						break;

					case PickupTypes.Invulnerability:
						// Timed power-ups are hidden and passed to the player ship through
						// AddPickup; the pickup object is not trashed here.
						mCollected = true;
						IsRenderable = false;
						App.sGame.mPlayerShip.AddPickup(this);
						break;

					case PickupTypes.Invisibility:
						mCollected = true;
						IsRenderable = false;
						App.sGame.mPlayerShip.AddPickup(this);
						break;

					case PickupTypes.SuperShot:
						mCollected = true;
						IsRenderable = false;				
						App.sGame.mPlayerShip.AddPickup(this);
						break;

					case PickupTypes.DataCan:
						// The collected count is raised, copied to script and recorded in player
						// state before the can is trashed.
						++sCollectedDataCannisterCount;
						TTScript.Set("Param.CollectedDataCannisterCount", sCollectedDataCannisterCount);

						App.sParticleManager.AddParticleBurstSmall(mPosition, Team, IsOnScreen(false));
						App.sPlayerState.CollectDataCan(this);
						trash = true;

						autoCollect = false;
						break;
				}

				if (!failedToCollect)
				{
					// Script has the option to override details of the pickup.
					if (Level.sScript.FuncExists("OnPickup"))
					{
						// The script reads the pickup's type name from Param.Pickup.
						TTScript.Set("Param.Pickup", mTypeName);
						Level.sScript.Call("OnPickup", false);
					}

					if (autoCollect)
					{
						// The global flag defaults to "False"; the first automatic pickup sets it
						// to "True" and shows the tutorial message, and later pickups skip it.
						TTSetting tutMode = TTScript.GetDefault("Global.Var.FirstPickup", "False");

						if (!tutMode.Boolean)
						{
							tutMode.SetData("True");
							HudManager.AddLevelMessage("IMAGE_MotherTree " + "TEXT_MESSAGE_FIRST_PICKUP");
						}
					}

					// For example StasisBomb gives TEXT_MESSAGE_PICKUP_USED_STASISBOMB, shown only
					// if the locale has that key.
					string message = "TEXT_MESSAGE_PICKUP_USED_" + Enum.GetName(typeof(PickupTypes), PickupType).ToUpper();

					if (App.sLocale.Contains(message))
					{
						HudManager.AddMessage(message);
					}

					if (!string.IsNullOrEmpty(SfxCollected))
					{
						App.sSoundManager.Play(SfxCollected, 1.0f, 0f, false, false);
					}
				}
			}
		}
		else
		{
			mTime -= time;

			// The warning starts at a third of PickupTimer: with PickupTimer 9 it begins once
			// mTime is 3 or less, and is created only once.
			if (mTime <= PickupTimer / 3f)
			{
				if (!string.IsNullOrEmpty(SfxWarning))
				{
					if (mSfxLoopingWarning == null)
					{
						mSfxLoopingWarning = App.sSoundManager.Play(SfxWarning, 1.0f, 0f, true, false);
					}
				}
			}

			if (mTime <= LeadInTimer)
			{
				// The flag is set only when a lead-in sound exists, so a missing sound is
				// re-checked each frame without effect.
				if (!mLeadInSfx)
				{
					if (!string.IsNullOrEmpty(SfxLeadIn))
					{
						mLeadInSfx = true;
						App.sSoundManager.Play(SfxLeadIn, 1.0f, 0f, false, false);
					}
				}
			}

			// On expiry the warning stops, and bombs take the player ship's team before exploding;
			// the stasis bomb passes PickupEffectTimer.
			if (mTime <= 0)
			{
				if (mSfxLoopingWarning != null)
				{
					mSfxLoopingWarning.Stop();
					mSfxLoopingWarning = null;
				}

				if (!string.IsNullOrEmpty(SfxExpired))
				{
					App.sSoundManager.Play(SfxExpired, 1.0f, 0f, false, false);
				}

				switch (PickupType)
				{
					case PickupTypes.Bomb:
						SetTeam(App.sGame.mPlayerShip.Team);
						Explode();
						trash = true;
						break;

					case PickupTypes.StasisBomb:
						SetTeam(App.sGame.mPlayerShip.Team);
						ExplodeStasis(PickupEffectTimer);
						trash = true;
						break;
				}
			}
		}

		if (trash)
		{
			// Trashing is deferred to the end so both branches share one call.
			Trash();
		}
	}

	public override void Render()
	{
		if (mCollected)
		{
			SpriteInstance.RawElement rawTimer = mSpriteInstance.GetRawLayerElement("Timer", "Timer_1");
			float width = rawTimer.mElement.WidthBase;
			// The timer diameter shrinks linearly from WidthBase to 0.2; with WidthBase 2,
			// PickupTimer 10 and mTime 5 the radius is (0.2 + 1.8 × 0.5) × 0.5 = 0.55.
			rawTimer.mRadius = (0.2f + ((width - 0.2f) * (mTime / PickupTimer))) * 0.5f;
		}

		base.Render();
	}

	/// <summary>
	/// Left empty so the base class's colonisation handling never runs for pickups.
	/// </summary>
	public override void OnColonised()
	{
	}

	/// <summary>
	/// Parses keyword/value pairs: ID then a value, Position then x and y, Colony then a name;
	/// unknown keywords throw, and a missing value runs past the array and throws.
	/// </summary>
	private static void SpawnDataCanCB(string[] parameters)
	{
		string data = null;
		Vector2 pos = new Vector2(256,256);
		bool useColony=true;
		Colony colony = null;

		for (int p = 0; p < parameters.Length; ++p)
		{
			string keyword = parameters[p];
			if (String.Compare(keyword, "ID", true) == 0)
			{
				data = parameters[++p];
			}
			else if (String.Compare(keyword, "Position", true) == 0)
			{
				// A failed parse leaves that component at 0.
				Single.TryParse(parameters[++p], out pos.x);
				Single.TryParse(parameters[++p], out pos.y);
				useColony=false;
			}
			else if (String.Compare(keyword, "Colony", true) == 0)
			{
				colony = Colony.GetColony(parameters[++p]);
			}
			else
			{
				throw new System.Exception("SpawnDataCan:: Unknown Parameter:" + keyword);
			}
		}

		// Either Position or Colony is required; if both are given, Position wins but the colony
		// is still passed to Activate.
		if (colony == null && useColony)
		{
			throw new System.Exception("SpawnDataCan: Missing Position parameter or Colony not specified");
		}

		if (data == null)
		{
			throw new System.Exception("SpawnDataCan: No ID provided");
		}
		
		// Every spawn request counts toward the initial total; a can already in player state
		// counts as collected and no pickup is created.
		++sInitialDataCannisterCount;
		TTScript.Set("Param.InitialDataCannisterCount", sInitialDataCannisterCount);

		if (App.sPlayerState.CollectedDataCan(data))
		{
			++sCollectedDataCannisterCount;
			TTScript.Set("Param.CollectedDataCannisterCount", sCollectedDataCannisterCount);
			return;
		}
		
		if (colony != null && useColony)
		{
			pos = colony.GetEmptySpace();
		}
		
		// The "DataCanPickup" template must produce a Pickup; the null team is replaced inside
		// Activate.
		Pickup pickup = (Pickup)App.sMobManager.Create("DataCanPickup");
		pickup.Activate(new Attributes(1.0f, 1.0f, 1.0f),
										pos, colony, null);
		pickup.Name = "DataCan_" + data;
		pickup.DataCanID = data;
	}
}
