/*
 * Vehicle spawned by the SpawnSoloShip script keyword, with stats taken from a level-up config
 * chosen by specialisation path and level index. The keyword callback parses name-value
 * parameters, resolves team, colony and position, creates the mob by type and calls Activate.
 * Activate runs the base activation, then InitialiseLevelUp overwrites the attributes and derives
 * health, speed and damage, and finally the AI starts. TryAttack fires from the sprite's Nose
 * point and plays SfxAttack, and Die drops energy unless the death is quiet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaLix;
using Tuna;

public class SoloShip : Vehicle
{	
    /// <summary>
    /// Scales both ends of the config speed range. For example, (10, 20) becomes (8.6, 17.2).
    /// </summary>
    private const float SpeedRangeModifier			= 0.86f;
	/// <summary>
	/// Multiplies the config acceleration baseline. For example, 2.0 becomes 0.6.
	/// </summary>
	private const float AccelerationMaxBaselineModifier	= 0.3f;
	public int mLevelUpIndex;
    public Attributes.Types mAttributeSpecialisation;

    public string SfxAttack { get; set; }

    /// <summary>
    /// Registers the SpawnSoloShip keyword, so it must run before any script uses that keyword.
    /// </summary>
    public static void InitialiseApp()
    {
		TTScript.AddKeywordDelegate("SpawnSoloShip", SpawnSoloShipCB);
    }

    public override void CloneConfiguration(Mob mob)
    {
        base.CloneConfiguration(mob);

        // The target must itself be a SoloShip, or the cast throws.
        SoloShip o = (SoloShip)mob;

		o.SfxAttack = SfxAttack;
    }

    public void Activate(Vector2 atPosition, float atAngle, Colony colony, Team team, int levelUpIndex, Attributes.Types attributeSpecialisation)
    {
        mLevelUpIndex = levelUpIndex;
        mAttributeSpecialisation = attributeSpecialisation;

        // InitialiseLevelUp overwrites these attributes of 1 just below.
        base.Activate(new Attributes(1, 1, 1), atPosition, atAngle, colony, team);

		List<LevelUpConfig> configs = App.sLevelUpManager.GetLevelUpConfigs(mAttributeSpecialisation);
        // The level index picks a config from the path's list, and an index outside that list
        // throws.
        InitialiseLevelUp(configs[mLevelUpIndex]);

        // Random start value for the attack countdown, drawn with AttackTimer as its argument.
        mAttackTime = App.sRandom.Randf(AttackTimer);

        StartAIStateMachine();
    }
    public void InitialiseLevelUp(LevelUpConfig levelUpConfig)
    {
        // The specialised attribute gets PrimaryAttribute and the other two get
        // SecondaryAttribute. Any other type, such as None, gives all three PrimaryAttribute.
        switch (levelUpConfig.m_Specialisation)
        {
            case Attributes.Types.Energy:
                mAttributes.energy   = levelUpConfig.PrimaryAttribute;
                mAttributes.strength = levelUpConfig.SecondaryAttribute;
                mAttributes.speed    = levelUpConfig.SecondaryAttribute;
                break;
                
            case Attributes.Types.Strength:
                mAttributes.strength = levelUpConfig.PrimaryAttribute;
                mAttributes.energy   = levelUpConfig.SecondaryAttribute;
                mAttributes.speed    = levelUpConfig.SecondaryAttribute;
                break;

            case Attributes.Types.Speed:
                mAttributes.speed    = levelUpConfig.PrimaryAttribute;
                mAttributes.energy   = levelUpConfig.SecondaryAttribute;
                mAttributes.strength = levelUpConfig.SecondaryAttribute;
                break;

            default:
                mAttributes.speed    = levelUpConfig.PrimaryAttribute;
                mAttributes.energy   = levelUpConfig.PrimaryAttribute;
                mAttributes.strength = levelUpConfig.PrimaryAttribute;
                break;
        }

        Sprite               = levelUpConfig.Sprite;
        HealthRegenRate      = levelUpConfig.HealthRegenRate;
        HealthRange          = levelUpConfig.HealthRange;
        HealthPowerRule      = levelUpConfig.HealthPowerRule;
        SpeedRange           = levelUpConfig.SpeedRange;
        SpeedPowerRule       = levelUpConfig.SpeedPowerRule;
        AttackDamageRange    = levelUpConfig.AttackDamageRange;
        AttackDamagePowerRule= levelUpConfig.AttackDamagePowerRule;
        AttackTimer          = levelUpConfig.AttackTimer;
        mAttackRange         = levelUpConfig.AttackRange;
        AccelerationMaxBaseline      = levelUpConfig.AccelerationMaxBaseline;
	    SpeedVariationMulti          = SpeedVariationMulti;
	    AccelerationVariationMulti   = AccelerationVariationMulti;
        FieldOfView          = levelUpConfig.FieldOfView;

        // The config ranges are reduced after copying, so the stats below use the smaller values.
        SpeedRange           = new Vector2(SpeedRange.x * SpeedRangeModifier, SpeedRange.y * SpeedRangeModifier);
		AccelerationMaxBaseline   *= AccelerationMaxBaselineModifier;
	    
		// Each stat is PowerRule applied to one attribute with its own range and rule: energy for
		// health, speed for top speed and strength for damage.
		mHealthMax               = PowerRule(mAttributes.energy,   HealthRange,         HealthPowerRule);
		mSpeedMax                = PowerRule(mAttributes.speed,	   SpeedRange,          SpeedPowerRule);
		mAttackDamage            = PowerRule(mAttributes.strength, AttackDamageRange,   AttackDamagePowerRule);
		
		// Terraforming uses an average of the attributes
		mTerraformEnergy         = PowerRule((mAttributes.energy+mAttributes.strength+mAttributes.speed)/3, TerraformEnergyRange, TerraformEnergyPowerRule);    

	    // Health starts full, and the speed baseline, the target and the current maximum are all
	    // set to the new top speed.
	    mHealth		            = mHealthMax;
	    mHealthRegenRate		= HealthRegenRate;
	    mSpeedMaxBaseline		= mSpeedMax;
	    mSpeedMaxTarget		    = mSpeedMaxBaseline;
        mAccelerationMaxCurrent = AccelerationMaxBaseline;
        mDrag		            = DragBaseline;
	    mSpeedMax				= mSpeedMaxTarget;
		
		// Clamped so that a shorter timer from the new config does not leave a longer wait
		// pending.
		mAttackTime = Math.Min(mAttackTime, AttackTimer);

		SetSpriteDef(Sprite, true);
    }
    public override void EntityUpdate(float time)
    {
        base.EntityUpdate(time);

        // When enemy debug rendering is on, stat lines show level, path, health, regen, damage,
        // attributes and the attack timer.
        if (App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Enemies)
        {
            StatRecordLine("~Cg~Level:~Cw~{0} ~Cg~Path:~Cw~{1}", mLevelUpIndex, Enum.GetName(typeof(Attributes.Types), mAttributeSpecialisation));
            StatRecordLine("~Cg~H:~Cw~{0,3:F0}~Cg~/~Cw~{1:F0} ~Cg~Regen:~Cw~{2:F2} ~Cg~Atk:~Cw~{3:F2}",
                Health, mHealthMax, mHealthRegenRate, mAttackDamage);
            StatRecordLine("~Cg~En:~Cw~{0:F2} ~Cg~St:~Cw~{1:F2} ~Cg~Sp:~Cw~{2:F2}",
                mAttributes.energy, mAttributes.strength, mAttributes.speed);
            StatRecordLine("~Cg~AtkRate:~Cw~{0:F2} ~Cd~({1,4:F2})",
                AttackTimer, mAttackTime);
        }
    }



    public override bool TryAttack(float time)
    {
        float attackRange = mAttackRange * mAttackRange;
        Vector2 attachPoint = new Vector2(0.5f, 0.7f);
        SpriteInstance.RawLayer rl = mSpriteInstance.GetRawLayer("Nose");
        // Fires from the first element of the Nose layer when the sprite has one, and from the
        // ship's position otherwise.
        Vector2 here = rl != null ? mSpriteInstance.GetTransformedPoint(rl.mRawElements[0], attachPoint, mPosition, Scale, VisiblePitch, 0) : mPosition;
    
		Entity e = (Entity)FindAttackTarget(here, attackRange, TargetOptions.Player | TargetOptions.Artifacts, null);
        if (null != e)
        {
            e.AttackedBy(this, mAttackDamage);

            if (rl != null)
            {
                App.sParticleManager.AddPulseLaser(this, rl.mRawElements[0], attachPoint, e, null);
            }
            else
            {
                App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, e, null);
            }

            float volume, pitchMod;
			GetSoundParameters(out volume, out pitchMod);		

			App.sSoundManager.Play(SfxAttack, volume, pitchMod);
            
            return true;
        }

        return false;
    }

    public override void Die(bool exploded = false, bool trash = true, bool quietly = false)
    {
        // Energy is dropped only for deaths that are not quiet, before the base death runs.
        if (!quietly)
        {
            DropEnergy();
        }
        base.Die(exploded, trash, quietly);
    }

    #region Private methods
	/// <summary>
	/// Parameters come as name-value pairs matched case-insensitively, and Position takes two
	/// values. A name with no following value throws on the index, and an unknown name throws. A
	/// failed number parse leaves that value at 0, because TryParse writes 0 on failure.
	/// </summary>
	private static void SpawnSoloShipCB(string[] parameters)
	{
		// Default spawn point when no Position is given and no colony supplies one.
		Vector2 position = new Vector2(256, 256);
		bool needPositon = true;
		float angle      = 0;
		string type      = null;
		Team team        = null;
		Colony colony    = null;
		string tag       = null;
		int levelUpIndex  = 0;
        Attributes.Types attributeSpecialisation = Attributes.Types.None;

		for (int index = 0; index < parameters.Length; index++)
		{
			string name = parameters[index];

			if(string.Compare(name, "Type", true)==0)
			{
				type = parameters[++index];
			}
			else if(string.Compare(name, "Position", true)==0)
			{
				float.TryParse(parameters[++index], out position.x);
				float.TryParse(parameters[++index], out position.y);
				needPositon = false;
			}
			else if(string.Compare(name, "Angle", true)==0)
			{
				float.TryParse(parameters[++index], out angle);
			}
			else if(string.Compare(name, "Team", true)==0)
			{
				team = Team.GetTeam(parameters[++index]);
			}
			else if(string.Compare(name, "Colony", true)==0)
			{
				colony = Colony.GetColony(parameters[++index]);
			}
			else if(string.Compare(name, "Label", true)==0)
			{
				tag = parameters[++index];
			}
			else if(string.Compare(name, "Level", true)==0)
			{
				int.TryParse(parameters[++index], out levelUpIndex);
			}
			else if (string.Compare(name, "Path", true) == 0)
            {
                // Enum.Parse is case-sensitive here and throws on an unknown path name.
                attributeSpecialisation = (Attributes.Types)Enum.Parse(typeof(Attributes.Types), parameters[++index]);
            }
            else
            {
                throw new Exception("Unknown Parameter:" + name);
			}
		}
		
		// Error checking
		if(type == null && colony == null)  // empty space is ok as way to simulate Wreckers eating ships.
		{
			// With no type and no colony, a position is required.
			if(needPositon)
				throw new Exception("Missing Type or Position parameter or Colony not specified");
		}
		// ignore ships for player colonies.
		if (colony != null && colony.mColonised == true && team != null && team.IsPlayer == false)
		{
			// We don't make solo ships for a Players colony.
			return;
		}
		
		// Find my team!
		if(team == null && colony == null)
		{
			// Without a team or colony, the colony is looked up from the position, and if none is
			// found the ship joins Team.Grey.
			colony = Colony.GetColony(position);
			if (colony == null)
			{
				team = Team.Grey;
			}
		}
		
		// Find my position!
		if(colony != null)
		{
			// A colony supplies a free spot only when no Position was given.
			if(needPositon)
				position = colony.GetEmptySpace();
		}
		
		// Type names the mob to create, and the result must be a SoloShip or the cast throws.
		SoloShip newMob = (SoloShip)App.sMobManager.Create(type);
		
		newMob.Activate(position, angle, colony, team, levelUpIndex, attributeSpecialisation);
		// Label and Name both take the Label parameter, which is null if it was not given.
		newMob.Label = tag;
        newMob.Name  = tag;
	}
	#endregion
}
