/*
 * Defines a winged enemy vehicle and the script command that spawns it. InitialiseApp registers
 * SpawnSeedlingsCB under the SpawnSeedlings keyword. The callback reads keyword-value parameters,
 * settles colony, team, attributes and position, then creates and activates the seedlings and adds
 * them to an AIGroup. Each update, EntityUpdate turns the current speed into mWingFold, which
 * Render writes into the wing elements' angles before drawing. TryAttack strikes an artifact or
 * the player from a point on the Nose layer, with a pulse laser effect and the SfxAttack sound.
 */
using System;
using ZalsaLix;
using Tuna;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;
using Vector2 = ZalsaLix.Vector2;

public class Seedling : Vehicle
{
	/// <summary>
	/// Scripts can only reach the spawn callback once this registration has run.
	/// </summary>
	public static void InitialiseApp()
	{
		TTScript.AddKeywordDelegate("SpawnSeedlings", SpawnSeedlingsCB);
	}

	public float WingFoldSpeedProportion { get; set; }
	public float WingFoldMax { get; set; }
	public string SfxAttack { get; set; }
	
	/// <summary>
	/// Written by CalculateWingFold on every EntityUpdate and read by Render to set the wing
	/// angles.
	/// </summary>
	protected float mWingFold; //0..1
	
	/// <summary>
	/// The base settings are copied first, then the three Seedling settings; the cast throws if mob
	/// is not a Seedling.
	/// </summary>
	public override void CloneConfiguration(Mob mob)
	{
		base.CloneConfiguration(mob);
		Seedling Seedling = (Seedling)mob;
		Seedling.WingFoldSpeedProportion = WingFoldSpeedProportion;
		Seedling.WingFoldMax = WingFoldMax;
		Seedling.SfxAttack = SfxAttack;
	}
	
	public override void Activate(Attributes attributes, Vector2 atPosition, float atAngle, Colony colony, Team team)
	{
		base.Activate(attributes, atPosition, atAngle, colony, team);
		
		// Randomise the initial attack time
		mAttackTime = Tuna.ExtensionMethods.Randf(App.sRandom, AttackTimer);
	}
	
	public override void EntityUpdate(float time)
	{
		base.EntityUpdate(time);
		
		// Refreshes mWingFold from the current speed so the next Render uses it.
		CalculateWingFold();

		if (App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Enemies)
		{
			StatRecordLine("~Cg~H:~Cw~{0,3:F0}~Cg~/~Cw~{1:F0} ~Cg~Regen:~Cw~{2:F2} ~Cg~Atk:~Cw~{3:F2}", Health, mHealthMax, mHealthRegenRate, mAttackDamage);
			StatRecordLine("~Cg~En:~Cw~{0:F2} ~Cg~St:~Cw~{1:F2} ~Cg~Sp:~Cw~{2:F2}", mAttributes.energy, mAttributes.strength, mAttributes.speed);
			StatRecordLine("~Cg~AtkRate:~Cw~{0:F2} ~Cd~({1,4:F2})", AttackTimer, mAttackTime);
		}
	}
		
	public override void Render()
	{
		//Look for the wing layer spec and animate it
		for(int i = 0; i < mSpriteDef.mLayers.Count; i++)
		{
			SpriteDef.Layer layerDef = mSpriteDef.mLayers[i];
			if (layerDef.Type != SpriteDef.ElementTypes.Wings)
				continue;
			// Only the first Wings layer is considered; with any other animation the search ends
			// and no angle changes.
			if (layerDef.Animation != SpriteDef.ElementAnimations.AngleWithSpeed)
				break;
			
			SpriteInstance.RawLayer layer = mSpriteInstance.mRawLayers[i];
			for(int j = 0; j < layer.mActiveElementsCount; j++)
			{
				Vector2 range = ((SpriteDef.WingElement)layerDef.mElements[j]).AngleRange;
				// range.y is the span added at full fold, not an upper bound: range (10, 30) with
				// mWingFold 0.5 gives 10 + 15 = 25.
				layer.mRawElements[j].mAngle = range.x + (range.y * mWingFold);
			}
			break;
		}
		// Runs after the angles are written, so this draw uses them.
		base.Render();
	}
	
	public override bool TryAttack(float time)
	{
		const float nosePosition = 0.5f; //0=back, 1=front
		const float noseYOffset = 0.7f; //0=top, 1=bottom
		float attackRange2 = mAttackRange * mAttackRange;
		
		Vector2 noseYXOffset = new Vector2(nosePosition, noseYOffset);
		SpriteInstance.RawLayer bodyLayer = mSpriteInstance.GetRawLayer("Nose");
		// With no Nose layer the attack starts from the mob's own position; otherwise the (0.5,
		// 0.7) point of that layer's first element is transformed by position, scale and pitch.
		Vector2 attackPosition = (bodyLayer != null) ? mSpriteInstance.GetTransformedPoint(bodyLayer.mRawElements[0], noseYXOffset , mPosition, Scale, VisiblePitch) : mPosition;
		
		Entity target = (Entity)FindAttackTarget(attackPosition, attackRange2, Entity.TargetOptions.Artifacts | Entity.TargetOptions.Player);

		// Damage, the laser and the sound happen only when a target is found, and the return value
		// tells the caller whether an attack was made.
		if (target != null)
		{
			target.AttackedBy(this, mAttackDamage);
			if (bodyLayer != null)
			{
				App.sParticleManager.AddPulseLaser(this, bodyLayer.mRawElements[0], noseYXOffset, target, null);
			}
			else
			{
				App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, target, null);
			}

			float pan, pitch;
			GetSoundParameters(out pan, out pitch);
			App.sSoundManager.Play(SfxAttack, pan, pitch);
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Maps the speed fraction to a fold: with WingFoldSpeedProportion 0.5 and WingFoldMax 2, 75%
	/// speed gives (0.75 - 0.5) / 0.5 = 0.5, times 2 = 1. Any speed fraction at or below the
	/// proportion ends at 0 after the clamp.
	/// </summary>
	public void CalculateWingFold()
	{
		//0..speedmax
		mWingFold = mSpeed / mSpeedMaxTarget;
		
		//SpeedMin..SpeedMax
		mWingFold = (mWingFold - WingFoldSpeedProportion) / (1f - WingFoldSpeedProportion);
		
		//0..1
		mWingFold *= WingFoldMax;
		mWingFold = TTMathf.Clamp(mWingFold, 0f,1f);
	}
	
	//"SpawnSeedlings Type Seedling Count 3 Position 256 256 Team White Attributes 1 0.5 0.75" 
	//"    SpawnSeedlings Type Seedling Count 5 Colony PoolA1"
	static void SpawnSeedlingsCB(string[] parameters)
	{
		// randomPosition and defaultAttributes record whether the script gave a position and
		// attributes; later that decides whether the colony supplies them.
		int count = 1;
		Vector2 position = new Vector2(256, 256);
		bool randomPosition = true;
		string type = null;
		Team team = null;
		Attributes attributes = new Attributes(0.5f, 0.5f, 0.5f);
		bool defaultAttributes = true;
		Colony colony = null;
		AIGroup group = null;
		string label = null;
		
		// Each keyword is matched case-insensitively and moves i past its own values, so the next
		// iteration reads the next keyword.
		for (int i = 0; i < parameters.Length; i++)
		{
			string strParam = parameters[i];
			if (String.Compare(strParam, "Type", true) == 0)
			{
				type = parameters[++i];
			}
			else if (String.Compare(strParam, "Count", true) == 0)
			{
				// If Count fails to parse, count becomes 0; the do-while below still creates one
				// seedling.
				int.TryParse(parameters[++i], out count);
			}
			else if (String.Compare(strParam, "Position", true) == 0)
			{
				// A coordinate that fails to parse becomes 0, yet the position still counts as
				// given.
				float.TryParse(parameters[++i], out position.x);
				float.TryParse(parameters[++i], out position.y);
				randomPosition = false;
			}
			else if (String.Compare(strParam, "Team", true) == 0)
			{
				team = Team.GetTeam(parameters[++i]);
			}
			else if (String.Compare(strParam, "Attributes", true) == 0)
			{
				float.TryParse(parameters[++i], out attributes.energy);
				float.TryParse(parameters[++i], out attributes.strength);
				float.TryParse(parameters[++i], out attributes.speed);
				defaultAttributes = false;
			}
			else if (String.Compare(strParam, "Colony", true) == 0)
			{
				colony = Colony.GetColony(parameters[++i]);
			}
			else if (String.Compare(strParam, "Label", true) == 0)
			{
				label = parameters[++i];
			}
			else
			{
				// Any unrecognised word aborts the whole command before anything is spawned.
				throw new Exception("Unknown Parameter:"+strParam);
			}
		}
		// Passes if a type, a colony or an explicit position is given.
		if (type == null && colony == null && randomPosition == true)
		{
			throw new Exception("Missing Type or Position parameter or Colony not specified");
		}

		//No team, try detecting the colony and set to the colony
		if (team == null && colony == null)
		{
			// The colony is looked up at the position (256, 256 unless given). When none is found
			// there, explicit Attributes are required and the seedlings join Team.Grey.
			colony = Colony.GetColony(position);
			if (colony == null)
			{
				if (defaultAttributes == true)
				{
					throw new Exception("Missing Attributes parameter, or Colony not specified");
				}
				
				team = Team.Grey;
			}
		}
		
		if (colony != null)
		{
			//Check to see if this colony has had its seedling build events already (ie the
			//        seedlings have been created) then exit.
			if (colony.mColonised == true)
			{
				// A colonised colony gets no new seedlings, so running the command again for it
				// does nothing.
				return;
			}
			
			//Try grabbing mobs with a matching type from the colony, if all are
			//present then no further creation is required
			Mob prototype;
			App.sMobPrototypeManager.GetPrototype(type, out prototype);
			//This may return null if the colony has insufficient or none of the
			//required numbers of seedlings.
			group = colony.GetGroup(prototype);
			
			//Colony overrides attributes
			if (defaultAttributes == true)
			{
				// Colony attributes are used only when the script gave none.
				attributes = colony.mAttributes;
			}
			
			if (randomPosition == true)
			{
				position = colony.GetEmptySpace();
			}
		}
		else
		{
			// Without a colony, the seedlings form a fresh group of their own.
			group = new AIGroup();
		}
		
		// Creates count seedlings, and always at least one.
		do
		{
			Seedling seedling = (Seedling)App.sMobManager.Create(type);
			seedling.Activate(attributes, position, 0, colony, team);
			seedling.Label = label;
			group.Add(seedling);
			
			// After each seedling except the last, up to 10 offsets of up to two radii per axis
			// from the current position are tried. The first offset outside scenery, and inside
			// the colony if there is one, becomes the next spawn point. If all ten fail, the next
			// seedling spawns on the same spot.
			if (count > 1)
			{
				int tries = 10;
				while(tries-- > 0)
				{
					Vector2 newloc = position;
					newloc.x += App.sRandom.Range(-seedling.Radius, seedling.Radius)*2;
					newloc.y += App.sRandom.Range(-seedling.Radius, seedling.Radius)*2;
					if (DistanceField.IsInScenery(newloc) == false)
					{
						if (colony != null && colony.IsInColony(newloc) == false)
							continue;
							
						position = newloc;
						break;
					}
				}
			}
		} while (--count > 0);
	}	
}
