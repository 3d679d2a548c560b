/*
 * Holds one collectable power-up's configuration and runtime state, and moves it through the free,
 * captured, collected and equipped states. It also runs activation, a per-frame countdown and
 * deactivation. Activate either fires once (Instant) or spawns a mob on the player's team. It
 * registers the artifact in the artifact manager's active, targeting and behaviour lists, and
 * ActivateAbilities applies the per-type effects. Deactivate undoes these steps. Update must run
 * every frame while the artifact is active to drive timers, detonations, looping sounds and the
 * overlay bar. InitialiseLevel must run after mob prototypes exist and before Affects is queried.
 */
using System.Collections.Generic;
using ZalsaLix;

/// <summary>
/// Artifact
/// </summary>
public class Artifact
{
    /// <summary>
    /// Instant artifacts expire as soon as they are used; Mob artifacts stay active with a spawned
    /// mob until they are deactivated or time out.
    /// </summary>
    public enum ActivationTypes
    {
        Instant,
        Mob,
    }

    public enum ArtifactStates
    {
        Free,
        Captured,
        Collected,
        Equipped,
    }

    public enum ArtifactTypes
    {
        Unknown,
        Decoy,
        Beacon,
        Avoid,
        Defender,
        Shield,
        Companion,
        Bomb,
        Health,
        StasisBomb,
        Fungus,
        Pacifier,
        LaserMine,
        Invisibility,

        MaxArtifacts,
    }

    /// <summary>
    /// Any value other than None puts the artifact in the manager's behaviour list while it is
    /// active.
    /// </summary>
    public enum BehaviourAffects
    {
        None,
        Attract,
        Repel,
    }


    public string mName;
    public ArtifactTypes mType;
    public TTSetting mSetting;
    public ArtifactMob mMob;

    /// <summary>
    /// Changed only by Collect, Remove, Equip, Unequip, Capture and Release; NewGame sets it back
    /// to Free.
    /// </summary>
    public ArtifactStates mState;
    /// <summary>
    /// True from a Mob-type Activate until Deactivate; an Instant activation never sets it.
    /// </summary>
    public bool mActivated;

    /// <summary>
    /// Set by every successful Activate and cleared only by Reset, so Equippable stays false until
    /// then.
    /// </summary>
    public bool mUsed;
    public bool mExpired;
    /// <summary>
    /// mTime and mHealth use -1 to mean "not yet set", so timed types start from Timer and Health
    /// recomputes its amount after Reset.
    /// </summary>
    public float mTime;
    public float mHealth;

    /// <summary>
    /// While true, the player ship's overlay bar shows mTime out of Timer; ActivateAbilities sets
    /// it and DeactivateAbilities clears it.
    /// </summary>
    public bool mPlayerBarOverlay;

    /// <summary>
    /// Prototype type names that InitialiseLevel resolves into mMobTypesAffected; a type matched by
    /// both lists ends up unaffected because ignores are applied second.
    /// </summary>
    public List<string> mMobsAffected;
    public List<string> mMobsIgnored;


    /// <summary>
    /// Indexed by mob type ID and sized to the prototype count; it stays null until InitialiseLevel
    /// runs.
    /// </summary>
    private bool[] mMobTypesAffected;

    private SoundVoice mSfxLoopingBusy;
    private SoundVoice mSfxLoopingWarning;
    /// <summary>
    /// Guards the lead-in sound so it plays only once until the next Reset.
    /// </summary>
    private bool mLeadInSfx;

    public bool Equippable { get { return !mUsed; } }
    public bool Usable { get { return !mExpired; } }
    public bool Viewed { get; set; }

    public bool Solo { get; set; }
    public ActivationTypes ActivationType { get; set; }
    public float Timer { get; set; }

    public Vector2 HealthRange { get; set; }
    public float HealthPowerRule { get; set; }

    public bool AttachedToPlayer { get; set; }
    public bool FixedPosition { get; set; }
    public Vector2 PlayerOffset { get; set; }

    public bool Target { get; set; }
    public bool PriorityTarget { get; set; }
    public BehaviourAffects BehaviourAffect { get; set; }

    public Vector2 Effect_DamageRange { get; set; }
    public float Effect_DamagePowerRule { get; set; }
    public Vector2 Effect_RangeRange { get; set; }
    public float Effect_RangePowerRule { get; set; }
    public float Effect_AttackTimer { get; set; }
    public float Effect_Timer { get; set; }

    public float Pacifier_Attack { get; set; }
    public float Pacifier_Speed { get; set; }

    public string SfxActivated { get; set; }
    public string SfxDeactivated { get; set; }
    public string SfxWarning { get; set; }
    public string SfxBusy { get; set; }
    public string SfxAttack { get; set; }
    public string SfxLeadIn { get; set; }
    public float LeadInTimer { get; set; }

    /// <summary>
    /// NewGame runs last so these defaults are already in place; its Deactivate returns at once
    /// because nothing is active yet.
    /// </summary>
    public Artifact(string name, ArtifactTypes type)
    {
        mName = name;
        mType = type;

        mMobsAffected = new List<string>();
        mMobsIgnored = new List<string>();

        Solo = true;
        HealthRange = Vector2.one;
        HealthPowerRule = 1.0f;

        NewGame();
    }

    /// <summary>
    /// Marks every prototype whose type, or any ancestor's type, matches a name in mMobsAffected,
    /// then clears those matching mMobsIgnored. Example: with Enemy affected and Drone ignored,
    /// where Drone derives from Enemy, Enemy types become true while Drone and its descendants
    /// become false.
    /// </summary>
    public void InitialiseLevel()
    {
        // Mob Types affected
        mMobTypesAffected = new bool[App.sMobPrototypeManager.Count];

        var mobValues = App.sMobPrototypeManager.mPrototypes.Values;
        foreach (string mobName in mMobsAffected)
        {
            var mobType = App.sMobPrototypeManager.GetPrototypeID(mobName);
            foreach (var mobMob in mobValues)
            {
                if (mobMob.IsType(mobType) == true)
                {
                    mMobTypesAffected[mobMob.mTypeID] = true;
                }
            }
        }

        foreach (string mobName in mMobsIgnored)
        {
            var mobType = App.sMobPrototypeManager.GetPrototypeID(mobName);
            foreach (var mobMob in mobValues)
            {
                if (mobMob.IsType(mobType) == true)
                {
                    mMobTypesAffected[mobMob.mTypeID] = false;
                }
            }
        }
    }

    /// <summary>
    /// Clears use, expiry, timer, health and the lead-in flag so the artifact behaves as new.
    /// mState and Viewed are kept, and NewGame resets those as well.
    /// </summary>
    public void Reset()
    {
        Deactivate();

        mUsed = false;
        mExpired = false;
        mHealth = -1.0f;
        mTime = -1.0f;
        mLeadInSfx = false;
    }

    public void NewGame()
    {
        Reset();

        Viewed = false;
        mState = ArtifactStates.Free;
    }

    /// <summary>
    /// Counts down the timed types. At zero, Bomb, StasisBomb and Pacifier mark themselves expired
    /// and detonate their mob but stay activated, while Avoid, Fungus and Invisibility deactivate.
    /// Other types leave mTime unchanged here.
    /// </summary>
    public void Update(float time)
    {
        if (mActivated == true)
        {
            switch (mType)
            {
                case ArtifactTypes.Bomb:
                    mTime -= time;
                    if (mTime <= 0f)
                    {
                        mTime = 0f;
                        mExpired = true;
                        mMob.Explode();
                    }
                    break;
                    
                case ArtifactTypes.StasisBomb:
                    mTime -= time;
                    if (mTime <= 0f)
                    {
                        mTime = 0f;
                        mExpired = true;
                        mMob.ExplodeStasis(Effect_Timer);
                    }
                    break;
                    
                case ArtifactTypes.Pacifier:
                    mTime -= time;
                    if (mTime <= 0f)
                    {
                        mTime = 0f;
                        mExpired = true;
                        mMob.ExplodePacifier(Effect_Timer, Pacifier_Attack, Pacifier_Speed);
                        if (string.IsNullOrEmpty(SfxAttack) == false)
                        {
                            App.sSoundManager.Play(SfxAttack);
                        }
                    }
                    break;

                case ArtifactTypes.Avoid:
                case ArtifactTypes.Fungus:
                case ArtifactTypes.Invisibility:
                    mTime -= time;
                    if (mTime <= 0f)
                    {
                        mTime = 0f;
                        mExpired = true;
                        Deactivate();
                    }
                    break;
                    
                default:
                    break;
            }
        }

        // Checked again because the countdown above may have just deactivated the artifact.
        if (mActivated == false)
        {
            return;
        }


        // The warning starts in the last third of Timer; for example, Timer 9 starts it once mTime
        // falls to 3. The null check starts the loop only once, and it replaces the busy loop.
        if ((mTime <= Timer / 3f) && (string.IsNullOrEmpty(SfxWarning) == false))
        {
            if (mSfxLoopingWarning == null)
            {
                // Stop the busy sfx (if its playing)
                if (mSfxLoopingBusy != null)
                {
                    mSfxLoopingBusy.Stop();
                    mSfxLoopingBusy = null;
                }

                mSfxLoopingWarning = App.sSoundManager.Play(SfxWarning, 1.0f, 0.0f, true, false);
            }
        }

        // The lead-in plays once per Reset, when mTime reaches LeadInTimer.
        if ((mTime <= LeadInTimer) && (mLeadInSfx == false) && (string.IsNullOrEmpty(SfxLeadIn) == false))
        {
            mLeadInSfx = true;
            App.sSoundManager.Play(SfxLeadIn);        
        }

        // Refreshes the overlay bar every frame from the current countdown.
        if (mPlayerBarOverlay == true)
        {
            App.sGame.mPlayerShip.mBarOverlayValue = mTime;
            App.sGame.mPlayerShip.mBarOverlayValueMax = Timer;
        }
    }

    /// <summary>
    /// Calling this while the artifact is active turns it off instead. Expired artifacts are
    /// ignored.
    /// </summary>
    public void Activate()
    {
        if (mActivated == true)
        {
            Deactivate();
            return;
        }

        if (Usable == false)
        {
            return;
        }


        // Mob limit
        // Solo
        if(Solo)
        {
            // Solo artifacts first deactivate every active artifact. The list is copied because
            // Deactivate removes entries, which would break a foreach over the live list.
            if (App.sArtifactManager.mActiveArtifacts.Count > 0)
            {
                var artifacts = App.sArtifactManager.mActiveArtifacts.ToArray();
                foreach(var artifact in artifacts)
                {
                    artifact.Deactivate();
                }
            }
        }        
        // 1+ (Artifacts with different typeOverride)
        else if(App.sArtifactManager.mActiveArtifacts.Count == 1)
        {
            // A non-solo artifact displaces another only when exactly one is active; with two or
            // more active, none is deactivated here.
            App.sArtifactManager.mActiveArtifacts[0].Deactivate();
        }


        // Marks the artifact as spent, so Equippable becomes false until Reset.
        mUsed = true;

        switch (ActivationType)
        {
            case Artifact.ActivationTypes.Instant:
                // An Instant artifact expires at once; for Health, ActivateAbilities may clear
                // this again if healing is left over.
                mExpired = true;
                if (string.IsNullOrEmpty(SfxActivated) == false)
                {
                    App.sSoundManager.Play(SfxActivated);
                }
                break;
                
            case Artifact.ActivationTypes.Mob:
                // Added to the active list before the mob is spawned and configured; Deactivate
                // removes it from the same list.
                mActivated = true;
                App.sArtifactManager.mActiveArtifacts.Add(this);

                SpawnMob(App.sGame.mPlayerShip.mAttributes);
                mMob.SetTeam(App.sGame.mPlayerShip.Team);
                mMob.UpdateSettings();

                if (string.IsNullOrEmpty(SfxActivated) == false)
                {
                    App.sSoundManager.Play(SfxActivated);
                }

                if (string.IsNullOrEmpty(SfxBusy) == false)
                {
                    if (mSfxLoopingBusy == null)
                    {
                        mSfxLoopingBusy = App.sSoundManager.Play(SfxBusy, 1.0f, 0.0f, true, false);
                    }
                }
                break;
        }

        // Runs for both activation types, so Instant artifacts also go through targeting and
        // behaviour registration.
        ActivateAbilities();
    }

    /// <summary>
    /// Does nothing when the artifact is not active, so Reset, Remove, Unequip and Release can call
    /// it unconditionally.
    /// </summary>
    public void Deactivate()
    {
        if (mActivated == false)
        {
            return;
        }

        // stop the busy loop sound if it exists
        if (mSfxLoopingBusy != null)
        {
            mSfxLoopingBusy.Stop();
            mSfxLoopingBusy = null;
        }

        // stop the warning loop sound if it exists
        if (mSfxLoopingWarning != null)
        {
            mSfxLoopingWarning.Stop();
            mSfxLoopingWarning = null;
        }


        // The artifact leaves the active list and is flagged inactive before its abilities are
        // withdrawn.
        App.sArtifactManager.mActiveArtifacts.Remove(this);
        mActivated = false;

        DeactivateAbilities();

        switch (ActivationType)
        {
            case ActivationTypes.Instant:
                if (string.IsNullOrEmpty(SfxDeactivated) == false)
                {
                    App.sSoundManager.Play(SfxDeactivated);
                }
                break;
                
            // A living mob is removed quietly, and a mob whose health is already zero or below
            // marks the artifact expired. A trashed mob, as after Collect, triggers neither.
            case ActivationTypes.Mob:
                if (mMob.IsTrashed == false)
                {
                    if (mMob.Health > 0f)
                    {
                        mMob.DieQuietly();
                    }
                    else
                    {
                        mExpired = true;
                    }
                }
                
                if (string.IsNullOrEmpty(SfxDeactivated) == false)
                {
                    App.sSoundManager.Play(SfxDeactivated);
                }
                break;
        }
    }

    /// <summary>
    /// Adds the artifact to the manager's targeting and behaviour lists as configured, then applies
    /// per-type effects to the player ship or to mMob.
    /// </summary>
    public void ActivateAbilities()
    {
        if (Target == true || PriorityTarget == true)
        {
            App.sArtifactManager.mAffectTargeting.Add(this);
        }

        if (BehaviourAffect != BehaviourAffects.None)
        {
            App.sArtifactManager.mAffectBehaviour.Add(this);
        }


        switch (mType)
        {
            // The heal amount is the stored remainder if there is one, otherwise it is derived
            // from the ship's energy, and whatever exceeds the missing health is kept. Example: an
            // amount of 50 with 20 missing stores 30 and clears mExpired, so the next use heals
            // 30. With 60 missing, the remainder clamps to 0 and mExpired is left as it was.
            case ArtifactTypes.Health:
                float amount;
                if (mHealth != -1f)
                {
                    amount = mHealth;
                }
                else
                {
                    amount = Entity.PowerRule(App.sGame.mPlayerShip.mAttributes.energy, HealthRange, HealthPowerRule);
                }

                float missing = App.sGame.mPlayerShip.HealthMax - App.sGame.mPlayerShip.Health;
                mHealth = amount - missing;
                
                if (mHealth > 0f)
                {
                    mExpired = false;
                }
                else
                {
                    mHealth = 0f;
                }

                // The full amount is passed regardless of how much health was missing.
                App.sGame.mPlayerShip.HealthModify(amount, true);
				App.sParticleManager.AddParticleBurstLarge(App.sGame.mPlayerShip.mPosition, App.sGame.mPlayerShip.Team, App.sGame.mPlayerShip.IsOnScreen());
                break;

            case ArtifactTypes.Bomb:
                // Bombs restart their fuse from Timer on every activation and take damage scaled
                // by the mob's strength.
                mTime = Timer;
                mMob.mAttackDamage = Entity.PowerRule(mMob.mAttributes.strength, Effect_DamageRange, Effect_DamagePowerRule);
                mMob.ExplosionRangeRange = Effect_RangeRange;
                mMob.ExplosionRangePowerRule = Effect_RangePowerRule;
                break;

            case ArtifactTypes.StasisBomb:
            case ArtifactTypes.Pacifier:
                mTime = Timer;
                mMob.ExplosionRangeRange = Effect_RangeRange;
                mMob.ExplosionRangePowerRule = Effect_RangePowerRule;
                break;

            // The timer is set only when unset, so the remaining time carries over when the
            // artifact is turned off and on again, until Reset.
            case ArtifactTypes.Fungus:
                if (mTime == -1f)
                {
                    mTime = Timer;
                }
                mMob.mAttackRange = Entity.PowerRule(mMob.mAttributes.strength, Effect_RangeRange, Effect_RangePowerRule);
                mMob.AttackTimer = Effect_AttackTimer;
                break;

            case ArtifactTypes.Avoid:
                mPlayerBarOverlay = true;
                if (mTime == -1f)
                {
                    mTime = Timer;
                }
                break;
                
            case ArtifactTypes.Defender:
                mMob.mAttackRange = Entity.PowerRule(mMob.mAttributes.strength, Effect_RangeRange, Effect_RangePowerRule);
                mMob.AttackTimer = Effect_AttackTimer;
                break;
                
            case ArtifactTypes.Companion:
                mMob.mAttackDamage = Entity.PowerRule(mMob.mAttributes.strength, Effect_DamageRange, Effect_DamagePowerRule);
                mMob.mAttackRange = Entity.PowerRule(mMob.mAttributes.strength, Effect_RangeRange, Effect_RangePowerRule);
                mMob.AttackTimer = Effect_AttackTimer;
                break;
                
            case ArtifactTypes.LaserMine:
                mMob.mAttackDamage = Entity.PowerRule(mMob.mAttributes.strength, Effect_DamageRange, Effect_DamagePowerRule);
                mMob.mAttackRange = Entity.PowerRule(mMob.mAttributes.strength, Effect_RangeRange, Effect_RangePowerRule);
                mMob.AttackTimer = Effect_AttackTimer;
                break;
                
            case ArtifactTypes.Invisibility:
                mPlayerBarOverlay = true;
                if (mTime == -1f)
                {
                    mTime = Timer;
                }
                break;

            default:
                break;
        }


        // Shows the bar at once with the starting values; Update keeps it current.
        if (mPlayerBarOverlay == true)
        {
            App.sGame.mPlayerShip.AddBarOverlay();
            App.sGame.mPlayerShip.mBarOverlayValue = mTime;
            App.sGame.mPlayerShip.mBarOverlayValueMax = Timer;
        }
    }

    /// <summary>
    /// Uses the same conditions as ActivateAbilities to remove what it added, so Target,
    /// PriorityTarget and BehaviourAffect should not change while the artifact is active.
    /// </summary>
    public void DeactivateAbilities()
    {
        if (Target == true || PriorityTarget == true)
        {
            App.sArtifactManager.mAffectTargeting.Remove(this);
        }

        if (BehaviourAffect != BehaviourAffects.None)
        {
            App.sArtifactManager.mAffectBehaviour.Remove(this);
        }

        if (mPlayerBarOverlay == true)
        {
            mPlayerBarOverlay = false;
            App.sGame.mPlayerShip.RemoveBarOverlay();
        }
    }

    /// <summary>
    /// The mob is trashed first, so the Deactivate inside Reset sees a trashed mob and skips
    /// DieQuietly. The live parameter is not read here.
    /// </summary>
    public void Collect(bool live = true)
    {
        // Trash any mob associated with this artifact...
        if (mMob != null)
        {
            mMob.Trash();
        }
        mState = ArtifactStates.Collected;
        Reset();
    }

    public void Remove()
    {
        if (mActivated == true)
        {
            Deactivate();
        }
        mState = ArtifactStates.Free;
    }

    public void Equip(bool live = true)
    {
        mState = ArtifactStates.Equipped;
    }

    public void Unequip()
    {
        if (mActivated == true)
        {
            Deactivate();
        }
        mState = ArtifactStates.Collected;
    }

    /// <summary>
    /// With live true, a level script function OnCaptureArtifact, if present, is called after
    /// Param.Artifact is set to this artifact's name. A mob with unit attributes is spawned when
    /// none exists.
    /// </summary>
    public void Capture(bool live = true)
    {
        mState = ArtifactStates.Captured;

        if (live == true)
        {
            if (Level.sScript.FuncExists("OnCaptureArtifact"))
            {
                TTScript.Set("Param.Artifact", mName);
                Level.sScript.Call("OnCaptureArtifact", false);
            }
        }

        if (mMob == null)
        {
            SpawnMob();
        }
        mMob.UpdateSettings();
    }

    /// <summary>
    /// Returns the artifact to Free after any deactivation and refreshes its mob's settings.
    /// </summary>
    public void Release()
    {
        if (mActivated == true)
        {
            Deactivate();
        }
        mState = ArtifactStates.Free;

        mMob.UpdateSettings();
    }

    public void SpawnMob()
    {
        // Uses attributes of 1 for each value.
        Attributes attributes = new Attributes(1f, 1f, 1f);
        SpawnMob(attributes);
    }

    /// <summary>
    /// Creates the mob from the prototype named "Artifact" plus mName, so a name Bomb uses
    /// prototype ArtifactBomb, and places it at the player ship. Nothing is created if mMob is
    /// already set.
    /// </summary>
    public void SpawnMob(Attributes attributes)
    {
        if (mMob == null)
        {
            var mob = (ArtifactMob) App.sMobManager.Create("Artifact" + mName);
            mob.Activate(attributes, App.sGame.mPlayerShip.mPosition);
        }
    }

    /// <summary>
    /// typeID indexes mMobTypesAffected directly, so InitialiseLevel must have run for the current
    /// prototype set.
    /// </summary>
    public bool Affects(int typeID)
    {
        return mMobTypesAffected[typeID];
    }
}
