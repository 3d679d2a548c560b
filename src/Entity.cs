/*
 * Provides the shared behaviour of game entities: activation from attribute values, per-tick
 * simulation, rendering, target search, damage, death and spawning from script keywords. Activate
 * turns three attributes into health, speed, attack damage and terraform energy through PowerRule,
 * then attaches the entity to a colony and team. FixedUpdate then runs each tick: it rebuilds
 * sprite data while mSpriteInstanceDirty is set, counts down stasis or pacified time, moves,
 * regenerates and calls the EntityUpdate hook. Damage goes through AttackedBy to HealthModify,
 * which calls Die at zero health, and Die detaches the entity from its group and flora before
 * trashing it. CreateRenderList stamps mRenderedFrameNum each frame, and IsOnScreen(false) reads
 * that stamp to decide whether sounds and particles are worth producing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using ZalsaLix;
using Tuna;

/// <summary>
/// Subclasses override the virtual Is* flags, Target, EntityUpdate, EnterStasis, EnterPacified and
/// the death hooks; the base class supplies the bookkeeping those overrides rely on.
/// </summary>
public class Entity : Mob
{
    /// <summary>
    /// Bits combine with bitwise OR; FindAttackTarget tests the Artifacts, Player, Leaves,
    /// DefenseLeaves and AllBasicNonFlora bits one after another, each with its own search.
    /// </summary>
    [Flags]
    public enum TargetOptions
    {
        None = 0,
        // Player Entity is a valid target
        Player = 1 << 0,
        // Friendly or Enemy Entities are valid targets
        Enemies = 1 << 1,
        // Friendly or Enemy Flora Leaves are valid targets
        Leaves = 1 << 2,
        // Friendly or Enemy Defense Leaves are valid targets
        DefenseLeaves = 1 << 3,
        // Artifacts are valid targets
        Artifacts = 1 << 4,
        // Non-Flora, Basic Vulnerable Entities
        AllBasicNonFlora = 1 << 5
    }

    /// <summary>
    /// Set at the end of CreateRenderList to the size of the manager's render list, so it counts
    /// everything in that list at that point, not just entities added by that call.
    /// </summary>
    public static float sEntityRenderCount;

    /// <summary>
    /// Null until Label is first read, which generates a value on demand.
    /// </summary>
    private string mLabel = null;
    private Team mTeam;	

    public Color[] mTeamColours;
    public Attributes mAttributes;

    public float mAttackDamage;

    protected float mTerraformEnergy;

    /// <summary>
    /// Stored in radians; zero means no view cone, and the target tests then skip the angle check
    /// entirely.
    /// </summary>
    public float mFieldOfView;
    /// <summary>
    /// Cached cosine of half the cone, compared against a dot product so no per-target arccos is
    /// needed; a 90 degree field gives cos(45°) ≈ 0.707, and any target whose unit direction dotted
    /// with the facing is below that is rejected.
    /// </summary>
    public float mCosHalfFieldOfView;

    public Flora mParentFlora;
    public Colony mParentColony;

    protected Drawing.Layers mRenderLayer;

    protected string mSpriteName;
    protected bool mSpriteInstanceDirty;

    public SpriteDef mSpriteDef;
    public SpriteInstance mSpriteInstance;

    protected SpriteDef mOverlaySpriteDef;
    protected SpriteInstance mOverlaySpriteInstance;
    protected int mOverlayLayerModifier;

    /// <summary>
    /// Frame number of the last render list that included this entity; IsOnScreen(false) compares
    /// it to the current frame instead of testing geometry again.
    /// </summary>
    protected uint mRenderedFrameNum;

    public float mAlpha;

    public string Sprite { get; set; }
    public string Layer { get; set; }

    /// <summary>
    /// Screen-space clip bounds, rebuilt by RecalculateBoundingRegion from the sprite clip radius;
    /// used for culling, debug drawing and energy drop placement.
    /// </summary>
    public ColAABBCircle mClipRegion = new ColAABBCircle();

    public float mHealthMax;
    protected float mHealth;
    protected float mHealthRegenRate;

    protected float mStasisTime;
    public float mPacifiedTime;

    /// <summary>
    /// Always the scaled radius: both the Scale and Radius setters recompute it, so a radius of 10
    /// at scale 1.5 gives 15.
    /// </summary>
    public float mRadius;

    /// <summary>
    /// Setting scale also marks the bounding region dirty so the clip region grows or shrinks on
    /// the next tick.
    /// </summary>
    protected float mScale;
    public float Scale
    {
        get { return mScale; }
        set
        {
            mScale = value;
            mRadius = mInternalRadius * mScale;
            mBoundingRegionDirty = true;
        }
    }

    /// <summary>
    /// Unscaled radius; the Radius getter returns this value, not mRadius, so callers of Radius see
    /// the size before scaling.
    /// </summary>
    private float mInternalRadius;
    public float Radius
    {
        get { return mInternalRadius; }
        set
        {
            mInternalRadius = value;
            mRadius = mInternalRadius * mScale;
            mBoundingRegionDirty = true;
        }
    }

    /// <summary>
    /// Set whenever size, position or sprite changes; FixedUpdate clears it and recalculates the
    /// clip region at most once per tick.
    /// </summary>
    protected bool mBoundingRegionDirty;

    /// <summary>
    /// Created lazily by the StatRecord methods and cleared at the start of every FixedUpdate, so
    /// it holds only the current tick's debug text.
    /// </summary>
    private StringBuilder mRecordedStats;

    public bool Rotateable { get; set; }
    public bool LineOfSight { get; set; }
    public bool VulnerableToBasicWeapons { get; set; }


    /// <summary>
    /// Reads and writes degrees while storing radians: 90 becomes about 1.5708. A value that
    /// converts to exactly the float 2π (360 degrees) is stored as 0, turning the cone check off,
    /// so a full-circle field reads back as 0.
    /// </summary>
    public float FieldOfView
    {
        get { return mFieldOfView * 57.29578f; }
        set
        {
            value *= 0.017453292f;
            if (value == 6.2831855f) { value = 0; }
            mFieldOfView = value;
            mCosHalfFieldOfView = TTMathf.Cos(mFieldOfView / 2);
        }
    }

    public float HealthRegenRate { get; set; }

    public Vector2 HealthRange { get; set; }
    public float HealthPowerRule { get; set; }

    public Vector2 SpeedRange { get; set; }
    public float SpeedPowerRule { get; set; }

    public Vector2 AttackDamageRange { get; set; }
    public float AttackDamagePowerRule { get; set; }

    public int HitParticleCountMax { get; set; }
    public float HitVelocityScale { get; set; }
    public Vector2 HitVelocityVariation { get; set; }
    public int DeathParticleCount { get; set; }
    public float DeathParticleVelocityScale { get; set; }
    public float DeathParticleVelocityVariation { get; set; }

    public bool ExplodeOnDeath { get; set; }
    public bool ExplodeFriendlyFire { get; set; }
    public Vector2 ExplosionRangeRange { get; set; }
    public float ExplosionRangePowerRule { get; set; }

    public Vector2 TerraformEnergyRange { get; set; }
    public float TerraformEnergyPowerRule { get; set; }

    public string SfxDeath { get; set; }

    /// <summary>
    /// Setting null is ignored, which lets SpawnEntities pass an absent label without discarding
    /// one already generated or assigned.
    /// </summary>
    public string Label
    {
        get
        {
            if (mLabel == null)
            {
                mLabel = Game.GenerateLabel(Game.LabelGenerator.Entity, App.sRandom);
            }
            return mLabel;
        }
        set
        {
            if (value != null)
            {
                mLabel = value;
            }
        }
    }

    public Team Team { get { return mTeam; } }

    public float Health { get { return mHealth; } }
    public float HealthMax { get { return mHealthMax; } }
    public float HealthProportion { get { return mHealth / mHealthMax; } }

    public bool IsAlive { get { return mHealth > 0; } }

    /// <summary>
    /// Dead or inactive entities are never targetable, and by default IsDamageable follows the same
    /// rule.
    /// </summary>
    public virtual bool IsTargetable { get { return IsActive && IsAlive; } }
    public virtual bool IsDamageable { get { return IsTargetable; } }

    public virtual bool IsPlayer { get { return false; } }
    public virtual bool IsFlora { get { return false; } }
    public virtual bool IsArtifact { get { return false; } }
    public virtual bool IsPickup { get { return false; } }
    public virtual Entity Target { get { return null; } }

    public bool InStasis { get { return mStasisTime > 0; } }
    public bool IsPacified { get { return mPacifiedTime > 0; } }

    // Every POi wants to have these
    public AIGroup mAIGroup;

    protected float mSpeedMax;

    public Vector2 mPosition;	
    public Vector2 mVelocity;
    protected float mRotation;

    /// <summary>
    /// Both pitch setters silently do nothing unless Rotateable, so non-rotating entities keep the
    /// zero rotation Activate gives them.
    /// </summary>
    public virtual float Pitch
    {
        get { return mRotation; }
        set { if (Rotateable) { mRotation = value; } }
    }
    public virtual float VisiblePitch
    {
        get { return mRotation;  }
        set { if (Rotateable) { mRotation = value; }  }
    }

    public Entity()
    {
        IsRenderable = true;
    }

    /// <summary>
    /// Registers the script keywords; SpawnEntity and SpawnEntities share one callback, while
    /// SpawnEnemies passes enemyOnly so spawns into a colonised colony are skipped.
    /// </summary>
    public static void InitialiseApp()
    {
        TTScript.AddKeywordDelegate("SpawnEntity", SpawnEntitiesCB);
        TTScript.AddKeywordDelegate("SpawnEnemies", SpawnEnemiesCB);
        TTScript.AddKeywordDelegate("SpawnEntities", SpawnEntitiesCB);
    }

    #region Pooling
    /// <summary>
    /// Copies configured settings from this prototype onto a pooled mob. Scale is applied before
    /// Radius, and Radius is given the unscaled mInternalRadius, so the target ends with mRadius
    /// equal to its new internal radius times its new scale. Layer is parsed into the render layer
    /// enum last; Enum.Parse throws if Layer is null or not a name in Drawing.Layers.
    /// </summary>
    public override void CloneConfiguration(Mob mob)
    {
        base.CloneConfiguration(mob);

        Entity e = (Entity)mob;
        e.Sprite = Sprite;
        e.Layer = Layer;
        e.Scale = Scale;
        e.Radius = mInternalRadius;
        e.Rotateable = Rotateable;
        e.LineOfSight = LineOfSight;
        e.VulnerableToBasicWeapons = VulnerableToBasicWeapons;
        e.FieldOfView = FieldOfView;

        e.HealthRegenRate = HealthRegenRate;

        e.HealthRange = HealthRange;
        e.HealthPowerRule = HealthPowerRule;

        e.SpeedRange = SpeedRange;
        e.SpeedPowerRule = SpeedPowerRule;

        e.AttackDamageRange = AttackDamageRange;
        e.AttackDamagePowerRule = AttackDamagePowerRule;

        e.HitParticleCountMax = HitParticleCountMax;
        e.HitVelocityScale = HitVelocityScale;
        e.HitVelocityVariation = HitVelocityVariation;

        e.DeathParticleCount = DeathParticleCount;
        e.DeathParticleVelocityScale = DeathParticleVelocityScale;
        e.DeathParticleVelocityVariation = DeathParticleVelocityVariation;

        e.ExplodeOnDeath = ExplodeOnDeath;
        e.ExplodeFriendlyFire = ExplodeFriendlyFire;
        e.ExplosionRangeRange = ExplosionRangeRange;
        e.ExplosionRangePowerRule = ExplosionRangePowerRule;

        e.TerraformEnergyRange = TerraformEnergyRange;
        e.TerraformEnergyPowerRule = TerraformEnergyPowerRule;

        e.SfxDeath = SfxDeath;

        e.mRenderLayer = (Drawing.Layers)System.Enum.Parse(typeof(Drawing.Layers), Layer);
    }

    /// <summary>
    /// Handles only properties of type Attributes, building one from the first three reals of the
    /// setting; returning false for any other type leaves that property to other handling.
    /// </summary>
    public override bool ReadProperty(object o, PropertyInfo property, TTSetting setting)
    {
        if (property.PropertyType == typeof(Attributes))
        {
            property.SetValue(this, new Attributes(setting.Reals[0], setting.Reals[1], setting.Reals[2]), null);
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resets every runtime value so a pooled instance starts clean. Flora skip SetSpriteDef here.
    /// The sprite is requested without immediate processing because attributes and team colours are
    /// only set later in this method; the dirty flag makes the next FixedUpdate process it.
    /// </summary>
    public virtual void Activate(Attributes attributes, Vector2 atPosition, Colony colony, Team team)
    {
        if (!IsFlora)
        {
            SetSpriteDef(Sprite, false);
        }

        mAttributes = attributes;
        // Example: energy 0.5 with HealthRange (10, 50) and HealthPowerRule 2 gives 10 + 40 × 0.25
        // = 20 maximum health, and health starts full.
        mHealthMax = PowerRule(mAttributes.energy, HealthRange, HealthPowerRule);
        mSpeedMax = PowerRule(mAttributes.speed, SpeedRange, SpeedPowerRule);
        mAttackDamage = PowerRule(mAttributes.strength, AttackDamageRange, AttackDamagePowerRule);
        // Terraform energy uses the mean of all three attributes, so (0.3, 0.6, 0.9) feeds 0.6
        // into PowerRule.
        mTerraformEnergy = PowerRule((mAttributes.energy + mAttributes.strength + mAttributes.speed) / 3.0f, TerraformEnergyRange, TerraformEnergyPowerRule);

        mHealth = mHealthMax;
        mHealthRegenRate = HealthRegenRate;

        mSpriteInstanceDirty = true;
        mBoundingRegionDirty = true;

        mRenderedFrameNum = 0;
        mOverlayLayerModifier = 1;

        mPosition = atPosition;
        mRotation = 0;
        mVelocity = Vector2.zero;
        mStasisTime = 0f;
        mPacifiedTime = 0f;

        mAlpha = 1f;

        // A colony takes precedence: the entity joins it and takes the colony's team, discarding
        // the team argument; with neither a colony nor a team the entity becomes grey.
        if (colony != null)
        {
            colony.AddEntity(this);
            team = colony.mTeam;
        }
        else if (team == null)
        {
            team = Team.Grey;
        }
        SetTeam(team);
    }
    #endregion

    /// <summary>
    /// Undoes every registration Activate and spawning made: announces the trash, leaves its AI
    /// group, parent flora and colony, drops sprite references and stops receiving events.
    /// </summary>
    protected override void OnTrash()
    {
        TTEventManager.BroadcastEvent("OnEntityTrash", this, null);

        if (mAIGroup != null)
        {
            mAIGroup.Remove(this);
        }

        if (mParentFlora != null)
        {
            mParentFlora.RemoveEntity(this);
        }

        if (mParentColony != null)
        {
            mParentColony.RemoveEntity(this);
        }

        mOverlaySpriteDef = null;
        mOverlaySpriteInstance = null;
        mSpriteInstance = null;

        TTEventManager.RemoveReceiver(this);
    }

    /// <summary>
    /// Order matters here: debug stats, sprite rebuild, then either stasis or pacified/movement
    /// handling, then the clip region refresh.
    /// </summary>
    public override void FixedUpdate(float time)
    {
        // Clearing first means any StatRecord calls made during this tick's update replace the
        // previous tick's text rather than accumulating.
        if (mRecordedStats != null && mRecordedStats.Length > 0)
        {
            StatsClear();
        }

        if (App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Entities)
        {
            StatRecordLine("{0} ~Cr~({1})", Label, Name);
            if (mParentFlora != null)
            {
                StatRecordLine("~Cg~Parent:~Cw~{0}", mParentFlora.Label);
            }

            StatRecordLine("~Cg~H:~Cw~{0,3:F0}~Cg~/~Cw~{1:F0} ~Cg~Regen:~Cw~{2:F2} ~Cg~Atk:~Cw~{3:F2}",
                            Health, mHealthMax, HealthRegenRate, mAttackDamage);

            StatRecordLine("~Cg~En:~Cw~{0:F2} ~Cg~St:~Cw~{1:F2} ~Cg~Sp:~Cw~{2:F2}",
                            mAttributes.energy, mAttributes.strength, mAttributes.speed);

            // The limits line printed depends on which of AI group, parent flora and group tracker
            // exist; the flora limit is shown only when the flora's spawn maximum is positive.
            if (mAIGroup != null)
            {
                if (mParentFlora != null)
                {
                    if (mAIGroup.mAIGroupTracker != null)
                    {
                        // Individual
                        AIGroupTracker tracker = mAIGroup.mAIGroupTracker;
                        int groupMax = Colony.GroupSizeMax;
                        int floraMax = mParentFlora.mSpawnMax;
                        int colonyMax = tracker.mSpawnMax;
                        int groupCnt = mAIGroup.Count;

                        if (floraMax > 0)
                        {
                            StatRecordLine("~Cg~GroupID:~Cw~{0} ~Cg~Cnt:~Cw~{1}~Cw~ ~Cr~-Limits- ~Cg~Group:~Cw~{2} ~Cg~Flora:~Cw~{3} ~Cg~Colony:~Cw~{4})",
                                            mAIGroup.mUID, groupCnt, groupMax, floraMax, colonyMax);
                        }
                        else
                        {
                            StatRecordLine("~Cg~GroupID:~Cw~{0} ~Cg~Cnt:~Cw~{1}~Cw~ ~Cr~-Limits- ~Cg~Group:~Cw~{2} ~Cg~Colony:~Cw~{3})",
                                            mAIGroup.mUID, groupCnt, groupMax, colonyMax);
                        }
                    }
                    else
                    {
                        int floraMax = mParentFlora.mSpawnMax;
                        int groupCnt = mAIGroup.Count;

                        StatRecordLine("~Cg~GroupID:~Cw~{0} ~Cg~Cnt:~Cw~{1} ~Cr~-Limits- ~Cg~Flora:~Cw~{2}",
                                        mAIGroup.mUID, groupCnt, floraMax);
                    }
                }
                else
                {
                    StatRecordLine("~Cg~GroupID:~Cw~{0} ~Cg~Cnt:~Cw~{1}", mAIGroup.mUID, mAIGroup.Count);
                }
            }

        }

        // Dynamic sprite or overlay instances are treated as changed every tick, so they are
        // reprocessed continuously.
        if (!mSpriteInstanceDirty)
        {
            // Check if anything has changed that would require a sprite update
            if (mSpriteInstance != null && mSpriteInstance.mDynamic)
            {
                mSpriteInstanceDirty = true;
            }
            else if (mOverlaySpriteInstance != null && mOverlaySpriteInstance.mDynamic)
            {
                mSpriteInstanceDirty = true;
            }
        }
        // Both dirty flags are cleared before RecalculateBoundingRegion, so the check at the end
        // of the tick does not recompute the region again unless movement sets the flag afresh.
        if (mSpriteInstanceDirty)
        {
            mSpriteDef.ProcessSpriteInstance(mSpriteInstance, mAttributes, mTeamColours);
            RefreshOverlay();

            RefreshSpriteForHealth();
            mSpriteInstanceDirty = false;
            mBoundingRegionDirty = false;
            RecalculateBoundingRegion();
        }

        // While in stasis the entity neither moves, regenerates nor runs EntityUpdate; only its
        // timer counts down.
        if (InStasis)
        {
            mStasisTime -= time;

            // InStasis is re-checked after the decrement so the final tick emits nothing.
            // Particles appear only when the entity was rendered this frame and Rand(12) returns
            // 0, with 2 + Rand(3) of them.
            if (InStasis && IsOnScreen(false) && App.sRandom.Rand(12) == 0)
            {
                int count = 2 + App.sRandom.Rand(3);
                for (int i = 0; i < count; ++i)
                {
                    // Make a random direction
                    float rotation = App.sRandom.Randf(6.2831855f);
                    float velocity = 2 + App.sRandom.Randf(2);
                    // Rotation 0 gives the direction (0, -1), matching the forward vector used by
                    // the target cone tests.
                    Vector2 dir = new Vector2(TTMathf.Sin(rotation), -TTMathf.Cos(rotation)) * velocity;
                    
                    // Team.ParticleColours supplies colour indices, which are then looked up in
                    // the stasis team's colour table.
                    int colourID = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
                    Color col = Team.Stasis.mColours[colourID];
                    App.sParticleManager.AddParticle(Particle.ParticleType.SpotSmall, mPosition, dir, col, col);
                }
            }
        }
        else
        {
            // Pacified time is only counted down outside stasis, so stasis pauses it.
            if (IsPacified)
            {
                mPacifiedTime -= time;

                if (IsPacified)
                {
                    if (IsOnScreen(false) && App.sRandom.Rand(12) == 0)
                    {
                        int count = 2 + App.sRandom.Rand(3);
                        for (int i = 0; i < count; ++i)
                        {
                            // Make a random direction
                            float rotation = App.sRandom.Randf(6.2831855f);
                            float velocity = 2 + App.sRandom.Randf(2);
                            Vector2 dir = new Vector2(TTMathf.Sin(rotation), -TTMathf.Cos(rotation)) * velocity;
                    
                            int colourID = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
                            Color col = Team.Pacified.mColours[colourID];
                            App.sParticleManager.AddParticle(Particle.ParticleType.SpotSmall, mPosition, dir, col, col);
                        }
                    }
                }
                else
                {
                    // Runs only on the tick the pacified timer passes zero, restoring attack
                    // damage to the value Activate derived from strength.
                    mAttackDamage = PowerRule(mAttributes.strength, AttackDamageRange, AttackDamagePowerRule);
                }
            }

            // Simple Euler step; any nonzero velocity marks the clip region for recalculation.
            mPosition += mVelocity * time;
            if (!mVelocity.IsZero())
            {
                mBoundingRegionDirty = true;
            }

            // Regeneration can be negative, and HealthModify may then kill and trash the entity
            // mid-update.
            if (!IsPlayer)
            {	
                HealthModify(time * mHealthRegenRate, false);
            }
            EntityUpdate(time);
        }

        // If regeneration or EntityUpdate trashed the entity this tick, the clip region update is
        // skipped, since OnTrash clears mSpriteInstance, which RecalculateBoundingRegion reads.
        if (IsTrashed) { return; }
        if (mBoundingRegionDirty)
        {
            mBoundingRegionDirty = false;
            RecalculateBoundingRegion();
        }
    }

    /// <summary>
    /// Per-tick hook for subclasses; it is not called while the entity is in stasis.
    /// </summary>
    public virtual void EntityUpdate(float time)
    {
    }

    /// <summary>
    /// The overlay is drawn on the layer mOverlayLayerModifier steps above the main one (one by
    /// default) and sized by the larger half-extent of the clip region rather than by Scale.
    /// </summary>
    public override void Render()
    {
        App.sDrawing.SetLayer(mRenderLayer);

        float angle = Rotateable ? VisiblePitch : mRotation;
        mSpriteInstance.Render(mPosition, Scale, angle, mAlpha);

        if (mOverlaySpriteDef != null)
        {
            App.sDrawing.SetLayer((Drawing.Layers)((int)mRenderLayer + mOverlayLayerModifier));
            mOverlaySpriteInstance.Render(mPosition, TTMathf.Max(mClipRegion.mRadius.x, mClipRegion.mRadius.y), angle);
        }

    }

    /// <summary>
    /// Rotating entities show their clip region as a circle and others as a box, matching the
    /// shapes the culling tests treat them as.
    /// </summary>
    public override void RenderDebug()
    {
        if (App.sDebugRenderOptions.ClipRegions)
        {
            App.sDrawing.SetLayer(Drawing.Layers.ForegroundDebugBg);
            if (Rotateable)
            {
                App.sDrawing.DebugCircle(mClipRegion.Center, mClipRegion.Radius, new Color(1, 1, 0, 0.1f));
            }
            else
            {
                App.sDrawing.DebugBox(new Vector2(mClipRegion.Left, mClipRegion.Top), new Vector2(mClipRegion.Width, mClipRegion.Height), new Color(1, 1, 0, 0.1f), Drawing.CoordSystems.Game);
            }

        }

        if (!App.sDebugRenderOptions.MarkersOnly && mRecordedStats != null && mRecordedStats.Length > 0)
        {
            App.sDrawing.SetLayer(Drawing.Layers.ForegroundDebugFg);
            // Flora label at their own position; other entities label beneath the bottom edge of
            // their clip region.
            App.sDrawing.DebugText(StatsGetString(), Drawing.CoordSystems.Game,
                                   IsFlora ? mPosition : new Vector2(mClipRegion.Center.x, mClipRegion.Bottom),
                                   Drawing.Anchor.Center | Drawing.Anchor.Top);
        }
    }

    /// <summary>
    /// Draws a leaf with this entity's render call, scaled by growth: current length 5 of target 10
    /// gives 0.5, then multiplied by the leaf type's scale.
    /// </summary>
    public void RenderLeaf(FloraLeaf leaf, float alpha)
    {
        float scale = leaf.mCurrentLength == leaf.mTargetLength ? 1.0f : leaf.mCurrentLength / leaf.mTargetLength;
        scale *= leaf.mLeafType.Scale;

        // Vector pointing down the length of the sprite
        float angle = leaf.mSpriteDef.AttachmentAngle + leaf.mCurrentAngle;
        Vector2 vec = new Vector2(TTMathf.Cos(angle), TTMathf.Sin(angle));

        // Vector at right angles to the sprite
        Vector2 perp = new Vector2(-vec.y, vec.x);

        Vector2 position = leaf.mStartPosition;
        // Subtracting a negated term adds the attachment offset along the leaf axis, then the
        // second line offsets across it, so the sprite's attachment point lands on the leaf start
        // position.
        position -= vec * -leaf.mSpriteInstance.mAttachmentPoint.x * scale;
        position -= perp * leaf.mSpriteInstance.mAttachmentPoint.y * scale;

        leaf.mSpriteInstance.Render(position, scale, angle, alpha);
    }

    #region Render Management
    /// <summary>
    /// Builds this frame's render list from active entities that pass the screen test and are
    /// active and renderable, stamping each with the frame number that IsOnScreen(false) reads.
    /// </summary>
    public static void CreateRenderList()
    {
        MobManager mobManager = App.sMobManager;
        ColAABBMinMax screenRegion = App.sGame.mCamera.mScreenRegionMinMax;
        ColAABBRadial screenRegionRadial = App.sGame.mCamera.mScreenRegionRadial;

        foreach (Mob mob in mobManager.ActiveMobs)
        {
            if (mob is Entity)
            {
                Entity entity = (Entity)mob;

                bool testPosition;
                // Rotating entities are tested as a circle against the min/max screen box;
                // non-rotating ones as a box against the radial screen region.
                if (entity.Rotateable)
                {
                    testPosition = Collision.TestCircleAABB(entity.mClipRegion, screenRegion);
                }
                else
                {
                    testPosition = Collision.TestAABBAABB(entity.mClipRegion, screenRegionRadial);
                }

                if (testPosition && entity.IsActive && entity.IsRenderable)
                {
                    entity.mRenderedFrameNum = App.RenderFrameNum;
                    mobManager.AddRender(mob);
                }
            }
        }

        sEntityRenderCount = mobManager.RenderMobs.Count;
    }

    /// <summary>
    /// With testNow false this only reports whether the last CreateRenderList included the entity,
    /// which is cheap but one frame stale; testNow true repeats the geometric test.
    /// </summary>
    public bool IsOnScreen(bool testNow = false)
    {
        if (!testNow)
        {
            return mRenderedFrameNum == App.RenderFrameNum;
        }

        bool testPosition;
        if (Rotateable)
        {
            testPosition = Collision.TestCircleAABB(mClipRegion, App.sGame.mCamera.mScreenRegionMinMax);
        }
        else
        {
            testPosition = Collision.TestAABBAABB(mClipRegion, App.sGame.mCamera.mScreenRegionRadial);
        }
        return testPosition;
    }
    #endregion

    /// <summary>
    /// Uses the larger of the sprite and overlay clip radii times scale, so an overlay bigger than
    /// the sprite still keeps the entity from being culled early.
    /// </summary>
    public virtual void RecalculateBoundingRegion()
    {
        float radius = mSpriteInstance.mClipRadius * mScale;
        if (mOverlaySpriteInstance != null)
        {
            radius = TTMathf.Max(radius, mOverlaySpriteInstance.mClipRadius * mScale);
        }

        mClipRegion.SetCenterRadius(mPosition, radius);
    }

    public virtual bool TryAttack(float time) { return false; }

    protected delegate bool IsTargetValid(object o);
    /// <summary>
    /// Returns an ArtifactMob, a FloraLeaf, an Entity or null. rangeSq shrinks to each accepted
    /// candidate's squared distance, so every later category must beat the closest target found so
    /// far; isTargetValidCB can veto player, leaf and non-flora candidates but is not consulted for
    /// artifacts.
    /// </summary>
    protected object FindAttackTarget(Vector2 position, float rangeSq, Entity.TargetOptions targetOptions, IsTargetValid isTargetValidCB = null)
    {
        object target = null;

        //Find highest priority artifact target in range and factor
        if ((targetOptions & TargetOptions.Artifacts) != TargetOptions.None)
        {
            foreach (Artifact artifact in App.sArtifactManager.mAffectTargeting)
            {
                object artifactTarget = null;
                float artifactDistance = 0;
                // A new artifact is only considered when nothing is chosen yet, the current choice
                // is not a priority target, or the new one is; TestTarget checks it against the
                // current rangeSq and reports its distance.
                if((target == null || !((ArtifactMob)target).mArtifact.PriorityTarget || artifact.PriorityTarget) &&
                    TestTarget(position, artifact.mMob, rangeSq, ref artifactTarget, ref artifactDistance))
                {
                    //send new target along
                    if(target == null || ((ArtifactMob)artifactTarget).mArtifact.PriorityTarget || artifactDistance < rangeSq)
                    {
                        if(target == null || !((ArtifactMob)target).mArtifact.PriorityTarget || artifactDistance < rangeSq)
                        {
                            target = artifactTarget;
                            rangeSq = artifactDistance;                            
                        }
                    }
                }
            }

            // A priority artifact ends the search at once, so no player, leaf or entity can
            // displace it.
            if (target != null && ((ArtifactMob)target).mArtifact.PriorityTarget)
            {
                return target;
            }
        }

        if ((targetOptions & TargetOptions.Player) != TargetOptions.None)
        {
            // Player and entity tests pass rangeSq twice: by value as the limit and by ref as the
            // output, so an accepted target narrows the range for later candidates.
            TestTarget(position, App.sGame.mPlayerShip, rangeSq, ref target, ref rangeSq, isTargetValidCB);
        }

        if ((targetOptions & TargetOptions.Leaves) != TargetOptions.None ||
            (targetOptions & TargetOptions.DefenseLeaves) != TargetOptions.None)
        {
            foreach (Flora p in App.sFloraManager.mTargetableFloraList)
            {
                // Flora of this entity's own team and flora not vulnerable to basic weapons are
                // never scanned.
                if (p.IsTargetable && p.VulnerableToBasicWeapons && p.Team != Team)
                {
                    // When the DefenseLeaves bit is set, only defense-spawned flora are searched,
                    // even if Leaves is set as well.
                    if ((targetOptions & TargetOptions.DefenseLeaves) != TargetOptions.None && p.mSpecies.SpawnRule != Flora.SpawnRules.Defense)
                    {
                        continue;
                    }

                    // The flora's clip box acts as a coarse filter before fetching and testing
                    // individual leaves.
                    if (Collision.SqDistPointAABB(position, p.mClipRegion) < rangeSq)
                    {
                        // Record a list of leaves on the flora
                        // If the flora is in range then collision test for each leaf in range
                        List<FloraLeaf> leaves = p.FindLeaves();
                        foreach (FloraLeaf leaf in leaves)
                        {
                            Vector2 leafPosition = leaf.GetTargettingPosition();
                            Vector2 dir = leafPosition - position;
                            float sqrMag = dir.sqrMagnitude;

                            if (sqrMag < rangeSq)
                            {
                                if (isTargetValidCB == null || isTargetValidCB(leaf))
                                {
                                    // Testing if leaf is within fov only matters if it's on a different contact
                                    if (FieldOfView != 0)
                                    {
                                        // target leaf Stem pointing here
                                        float sqRadius = Radius * 2;
                                        // Leaves closer than twice this entity's unscaled radius
                                        // skip the cone test; a radius of 8 gives 16, compared as
                                        // 256 against the squared distance.
                                        sqRadius = sqRadius * sqRadius;
                                        if (sqrMag > sqRadius)
                                        {
                                            // The result of FastSqr on the squared distance serves
                                            // as the length used to normalise dir before the dot
                                            // product with the forward vector.
                                            float mag = TTUtils.FastSqr(sqrMag);
                                            Vector2 dirNorm = dir / mag;
                                            Vector2 forwardVec = new Vector2(TTMathf.Sin(VisiblePitch), -TTMathf.Cos(VisiblePitch));
                                            float d = Vector2.Dot(forwardVec, dirNorm);
                                            if (d < mCosHalfFieldOfView)
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    //make sure there's a clear line of sight
                                    if (DistanceField.LineOfSight(position, leafPosition))
                                    {
                                        target = leaf;
                                        rangeSq = sqrMag;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Scans every active non-flora entity vulnerable to basic weapons; TestTarget rejects this
        // entity and its allies because they share its team.
        if ((targetOptions & TargetOptions.AllBasicNonFlora) != TargetOptions.None)
        {
            foreach (Mob mob in App.sMobManager.ActiveMobs)
            {
                if (mob is Entity)
                {
                    Entity entity = (Entity)mob;
                    if (!entity.IsFlora && entity.VulnerableToBasicWeapons)
                    {
                        TestTarget(position, entity, rangeSq, ref target, ref rangeSq, isTargetValidCB);
                    }
                }
            }
        }

        return target;
    }

    /// <summary>
    /// Writes validTarget and validTargetDistanceSq only on success, so a failed test leaves the
    /// caller's best candidate untouched. target must not be null, and the distance check is
    /// inclusive (&lt;=).
    /// </summary>
    protected bool TestTarget(Vector2 position, Entity target, float rangeSq, ref object validTarget, 
                              ref float validTargetDistanceSq, Entity.IsTargetValid isTargetValidCB = null)
    {
        if (target.IsTargetable && target.Team != Team)
        {
            Vector2 dir = target.mPosition - position;

            float sqrMag = dir.sqrMagnitude;
            if (sqrMag <= rangeSq)
            {
                if (isTargetValidCB == null || isTargetValidCB(target))
                {
                    // Testing if leaf is within fov only matters if it's on a different contact
                    if (FieldOfView != 0)
                    {
                        // target leaf Stem pointing here
                        float sqRadius = Radius + target.Radius;
                        sqRadius = sqRadius * sqRadius;
                        if (sqrMag > sqRadius)
                        {
                            float mag = TTUtils.FastSqr(sqrMag);
                            Vector2 dirNorm = dir / mag;
                            Vector2 forwardVec = new Vector2(TTMathf.Sin(VisiblePitch), -TTMathf.Cos(VisiblePitch));
                            float d = Vector2.Dot(forwardVec, dirNorm);
                            if (d < mCosHalfFieldOfView)
                            {
                                return false;
                            }
                        }
                    }

                    // Make sure contact can be reached (same distance field)
                    if (!LineOfSight || DistanceField.LineOfSight(position, target.mPosition))
                    {
                        validTarget = target;
                        validTargetDistanceSq = sqrMag;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Registers the explosion first, then dies with exploded set, which suppresses the normal
    /// death sound and feathers.
    /// </summary>
    public void Explode()
    {
        App.sExplosionManager.AddExplosion(this);

        if (IsAlive)	// Don't die twice
        {
            Die(true);
        }
    }

    /// <summary>
    /// Places every damageable non-flora entity of another team within the explosion range into
    /// stasis for the given time. The range comes from energy through PowerRule and is compared
    /// squared: range 5 covers squared offsets up to 25.
    /// </summary>
    public void ExplodeStasis(float time)
    {
        float range = PowerRule(mAttributes.energy, ExplosionRangeRange, ExplosionRangePowerRule);
        float sqRange = range * range;

        foreach (Mob mob in App.sMobManager.ActiveMobs)
        {
            if (mob is Entity)
            {
                Entity entity = (Entity)mob;
                if (entity.IsDamageable && !entity.IsFlora && entity.Team != Team)
                {
                    Vector2 offset = entity.mPosition - mPosition;
                    if (offset.sqrMagnitude <= sqRange)
                    {
                        entity.EnterStasis(time);
                    }
                }
            }
        }

        if (IsOnScreen(false))
        {
            if (!string.IsNullOrEmpty(SfxDeath))
            {
                App.sSoundManager.Play(SfxDeath);
            }

            App.sParticleManager.AddParticle(Particle.ParticleType.ExplosionFlash, mPosition, range, Team.Stasis, time);
        }

        if (IsAlive)	// Don't die twice
        {
            Die(true);
        }
    }

    /// <summary>
    /// Same range rule and selection as ExplodeStasis, but calls EnterPacified with the attack and
    /// speed multipliers instead.
    /// </summary>
    public void ExplodePacifier(float time, float attackMulti, float speedMulti)
    {
        float range = PowerRule(mAttributes.energy, ExplosionRangeRange, ExplosionRangePowerRule);
        float sqRange = range * range;

        foreach (Mob mob in App.sMobManager.ActiveMobs)
        {
            if (mob is Entity)
            {
                Entity entity = (Entity)mob;
                if (entity.IsDamageable && !entity.IsFlora && entity.Team != Team)
                {
                    Vector2 offset = entity.mPosition - mPosition;
                    if (offset.sqrMagnitude <= sqRange)
                    {
                        entity.EnterPacified(time, attackMulti, speedMulti);
                    }
                }
            }
        }

        if (IsOnScreen(false))
        {
            if (!string.IsNullOrEmpty(SfxDeath))
            {
                App.sSoundManager.Play(SfxDeath);
            }

            App.sParticleManager.AddParticle(Particle.ParticleType.ExplosionFlash, mPosition, range, Team.Pacified, time);
        }

        if (IsAlive)	// Don't die twice
        {
            Die(true);
        }
    }

    /// <summary>
    /// Maps an attribute through a power curve into [min, max]: with range (10, 50), attribute 0.5
    /// gives 30 for rule 1 and 20 for rule 2. For a positive rule, attribute 1 yields max and 0
    /// yields min.
    /// </summary>
    public static float PowerRule(float attribute, Vector2 minMax, float rule)
    {
        float range = minMax.y - minMax.x;
        float mod = TTMathf.Pow(attribute, rule);
        return minMax.x + (range * mod);
    }

    /// <summary>
    /// Skips the lookup and the sprite refresh when the current team already has this name.
    /// </summary>
    public void SetTeam(string teamName)
    {
        if (mTeam == null || mTeam.mName != teamName)
        {
            mTeam = Team.GetTeam(teamName);
            mTeamColours = mTeam.mColours;
            mSpriteInstanceDirty = true;
        }
    }

    /// <summary>
    /// Always swaps colours and marks the sprite dirty; team must not be null because its colours
    /// are read at once.
    /// </summary>
    public void SetTeam(Team team)
    {
        mTeam = team;
        mTeamColours = mTeam.mColours;
        mSpriteInstanceDirty = true;
    }

    /// <summary>
    /// With immediate false, only the definition and a fresh instance are set and the dirty flag is
    /// left for the next FixedUpdate. With immediate true the instance is processed at once, and
    /// the previous instance's dynamic flag is carried over onto the new one.
    /// </summary>
    public void SetSpriteDef(string name, bool immediate = true)
    {
        bool mDynamic = mSpriteInstance != null ? mSpriteInstance.mDynamic : false;

        mSpriteName = name;
        App.sSpriteManager.GetSpriteDef(name, out mSpriteDef);
        mSpriteInstance = mSpriteDef.CreateSpriteInstance();

        if (immediate)
        {
            mSpriteDef.ProcessSpriteInstance(mSpriteInstance, mAttributes, mTeamColours);
            mSpriteInstance.mDynamic = mDynamic;

            RefreshSpriteForHealth();
            RefreshOverlay();
            mSpriteInstanceDirty = false;
            mBoundingRegionDirty = false;
            RecalculateBoundingRegion();
        }
    }

    /// <summary>
    /// Looks the definition up again by name and reprocesses the existing instance without creating
    /// a new one, then resets the overlay, so any selected overlay is cleared.
    /// </summary>
    public void RebuildSprite()
    {
        if (mSpriteName != null)
        {
            App.sSpriteManager.GetSpriteDef(mSpriteName, out mSpriteDef);
        }

        mSpriteDef.ProcessSpriteInstance(mSpriteInstance, mAttributes, mTeamColours);
        RefreshSpriteForHealth();
        SelectOverlay(true);
    }

    /// <summary>
    /// With reset true the overlay definition is cleared, so the overlay ends up null; with reset
    /// false whatever mOverlaySpriteDef holds gets a fresh processed instance.
    /// </summary>
    public virtual void SelectOverlay(bool reset = true)
    {
        // Keep track of last overlay reference to flag up whether we need to recalculate the render boundaries.
        SpriteInstance lastOverlay = mOverlaySpriteInstance;
        if(reset)
        {
            mOverlayLayerModifier = 1;
            mOverlaySpriteDef = null;
        }

        if (mOverlaySpriteDef != null)
        {
            mOverlaySpriteInstance = mOverlaySpriteDef.CreateSpriteInstance();
            mOverlaySpriteDef.ProcessSpriteInstance(mOverlaySpriteInstance, mAttributes, mTeamColours);
        }
        else
        {
            mOverlaySpriteInstance = null;
        }

        // if overlay sprite instance has changed, flag up that the render boundaries need to be recalculated.
        if(lastOverlay != mOverlaySpriteInstance)
        {
            RecalculateBoundingRegion();
        }
    }

    /// <summary>
    /// Reprocesses the current overlay instance in place; it relies on an instance existing
    /// whenever an overlay definition is set.
    /// </summary>
    private void RefreshOverlay()
    {
        if (mOverlaySpriteDef != null)
        {
            mOverlaySpriteDef.ProcessSpriteInstance(mOverlaySpriteInstance, mAttributes, mTeamColours);
        }
    }

    /// <summary>
    /// Health is capped at mHealthMax but not floored until death. Returns true only when the
    /// change reaches zero or below: health 10 with value -15 becomes -5, is set to 0, Die runs and
    /// the method returns true. Healing at full health changes nothing and emits no particles.
    /// </summary>
    public bool HealthModify(float value, bool fx = false)
    {
        float before = mHealth;
        mHealth = TTMathf.Min(mHealth + value, mHealthMax);

        if (mHealth != before)
        {
            RefreshSpriteForHealth();

            if (mHealth > before)
            {
                App.sParticleManager.AddParticleBurstSmall(mPosition, Team, fx && IsOnScreen(false));
            }
            else if (mHealth <= 0)
            {
                mHealth = 0;
                Die();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Flora are excluded; for other entities each raw layer is recoloured against the sprite
    /// definition layer with the same index.
    /// </summary>
    public void RefreshSpriteForHealth()
    {
        if (!IsFlora)
        {
            for (int i = 0; i < mSpriteInstance.mRawLayers.Length; ++i)
            {
                HealthColouration(mSpriteDef.mLayers[i], mSpriteInstance.mRawLayers[i]);
            }
        }
    }

    private void HealthColouration(SpriteDef.Layer layer, SpriteInstance.RawLayer rawLayer)
    {
        // At full health the base colours are rewritten, so earlier damage tinting is removed once
        // health regenerates to the maximum.
        if (mHealth == mHealthMax)
        {
            // Update the colour for all the layers so lerp for damage is smooth

            for (int i = 0; i < rawLayer.mActiveElementsCount; ++i)
            {
                SpriteDef.Element element = layer.mElements[i];
                SpriteInstance.RawElement rawElement = rawLayer.mRawElements[i];
                rawElement.mColour1 = element.Colour1.GetColour(mTeamColours);
                rawElement.mColour2 = element.Colour2.GetColour(mTeamColours);
            }
            return;
        }

        // Tint grows with the square of missing health: half health gives 0.25, times a
        // HealthRecolourProportion of 0.8 gives 0.2, so each colour becomes 0.8 × base + 0.2 ×
        // damage colour.
        float unitLerp = (1 - HealthProportion);
        unitLerp *= unitLerp;
        unitLerp *= mSpriteDef.HealthRecolourProportion;

        Color damageColour = mSpriteDef.DamageColour.GetColour(mTeamColours) * unitLerp;
        float healthyColour = 1 - unitLerp;

        for (int i = 0; i < rawLayer.mActiveElementsCount; ++i)
        {
            SpriteDef.Element element = layer.mElements[i];
            SpriteInstance.RawElement rawElement = rawLayer.mRawElements[i];

            rawElement.mColour1 = (element.Colour1.GetColour(mTeamColours) * healthyColour) + damageColour;
            rawElement.mColour2 = (element.Colour2.GetColour(mTeamColours) * healthyColour) + damageColour;
        }      
    }

    /// <summary>
    /// Returns whether this hit killed the entity; undamageable entities ignore the hit and return
    /// false.
    /// </summary>
    public virtual bool AttackedBy(Entity other, float damage)
    {
        if (!IsDamageable) { return false; }

        bool dead = HealthModify(-damage);

        if (!dead)
        {
            float normDmg = damage / mHealthMax;
            // Damage is taken as a share of maximum health, capped at a quarter and rescaled to
            // 0..1: max 100 with damage 10 gives 0.1, then 0.4.
            normDmg = TTMathf.Min(normDmg, 0.25f) / 0.25f;

            // Continuing the example with HitParticleCountMax 5: 1 + (int)(0.4 × 5) = 3 feathers;
            // damage of a quarter or more gives 6, clamped to 5.
            int particleCount = 1 + (int)(normDmg * HitParticleCountMax);
            particleCount = TTMathf.Min(particleCount, HitParticleCountMax);

            float variation = HitVelocityVariation.x + (normDmg * (HitVelocityVariation.y - HitVelocityVariation.x));

            if (!IsFlora)
            {
                ShedFeather(particleCount, HitVelocityScale, variation);
            }
        }
        else if (ExplodeOnDeath)
        {
            Explode();
        }

        return dead;
    }

    public virtual void OnFloraAttacked(Entity other)
    {
    }

    /// <summary>
    /// Dies and trashes without sound, feathers or death events.
    /// </summary>
    public void DieQuietly()
    {
        Die(false, true, true);
    }

    /// <summary>
    /// Artifacts keep their health value. Sound and feathers only play when the death is neither
    /// quiet nor an explosion and the entity was rendered this frame. Die leaves the AI group and
    /// parent flora itself; the colony is left in OnTrash.
    /// </summary>
    public virtual void Die(bool exploded = false, bool trash = true, bool quietly = false)
    {
        if (!IsArtifact)
        {
            mHealth = 0;
        }

        if (!quietly && !exploded && IsOnScreen(false))
        {
            if (!string.IsNullOrEmpty(SfxDeath))
            {
                float volume;
                float pan;
                GetSoundParameters(out volume, out pan);
                App.sSoundManager.Play(SfxDeath, volume, pan);
            }
            ShedFeather(DeathParticleCount, DeathParticleVelocityScale, DeathParticleVelocityVariation);
        }

        if (!quietly)
        {
            if (IsPlayer)
            {
                TTEventManager.BroadcastEvent("OnPlayerDeath", this, null);
            }
            else
            {
                TTEventManager.BroadcastEvent("OnEntityDeath", this, null);
            }
        }

        if (mAIGroup != null)
        {
            mAIGroup.Remove(this);
        }

        if (mParentFlora != null)
        {
            mParentFlora.RemoveEntity(this);
        }

        // IsTrashed is checked so repeated deaths do not trash the same entity twice.
        if (trash && !IsTrashed)
        {
            Trash();
        }
    }

    public virtual void EnterStasis(float time)
    {
    }

    public virtual void EnterPacified(float time, float attackMulti, float speedMulti)
    {
    }

    /// <summary>
    /// A non-quiet flora death also releases this entity's terraform energy before it dies.
    /// </summary>
    public virtual void FloraDied(bool quietly = false)
    {
        if (!quietly)
        {
            DropEnergy();
        }
        Die(false, true, quietly);
    }


    public virtual void OnColonised()
    {
        Die();
    }

    /// <summary>
    /// Spreads particles around the entity's velocity times the given scale, each axis jittered
    /// within ±velocityVariation; colours are drawn from this entity's team colours through
    /// Team.ParticleColours indices.
    /// </summary>
    protected void ShedFeather(int particleCount, float deathParticleVelocityScale, float velocityVariation)
    {
        if (!IsOnScreen(false)) { return; }

        Vector2 dir = mVelocity * deathParticleVelocityScale;
        for (int i = 0; i < particleCount; ++i)
        {
            Vector2 vel = dir;
            vel.x += App.sRandom.Range(-velocityVariation, velocityVariation);
            vel.y += App.sRandom.Range(-velocityVariation, velocityVariation);

            int colour1ID = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
            int colour2ID = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
            App.sParticleManager.AddParticle(Particle.ParticleType.Wing, mPosition, vel, mTeamColours[colour1ID], mTeamColours[colour2ID]);
        }
    }

    /// <summary>
    /// Releases terraform energy once and then zeroes it, so later calls drop nothing. The cast
    /// applies before the multiply: energy 3.7 gives 3 × the random factor. Non-flora scatter it
    /// over 1.4 times their clip radius.
    /// </summary>
    protected void DropEnergy()
    {
        if (mTerraformEnergy != 0f)
        {
            if (IsFlora)
            {
                App.sEnergyManager.AddEnergySpread(mClipRegion.Center, mTerraformEnergy, 
                                                   (int)mTerraformEnergy * App.sRandom.Range(2, 5), mClipRegion.Radius);
            }
            else
            {
                App.sEnergyManager.AddEnergySpread(mClipRegion.Center, mTerraformEnergy,
                                   (int)mTerraformEnergy * App.sRandom.Range(2, 5), mClipRegion.Radius * 1.4f);
            }

            mTerraformEnergy = 0f;
        }
    }


    // Debug Rendering
    public void StatRecord(string s)
    {
        if (mRecordedStats == null)
        {
            mRecordedStats = new StringBuilder(64);
        }
        mRecordedStats.Append(s);
        mRecordedStats.Append(" ");
    }

    public void StatRecordLine(string s)
    {
        if (mRecordedStats == null)
        {
            mRecordedStats = new StringBuilder(64);
        }
        mRecordedStats.Append(s);
        mRecordedStats.Append("\n~Cw~");
    }

    public void StatRecordLine()
    {
        if (mRecordedStats == null)
        {
            mRecordedStats = new StringBuilder(64);
        }
        mRecordedStats.Append("\n~Cw~");
    }

    public void StatRecord(string format, params object[] args)
    {
        if (mRecordedStats == null)
        {
            mRecordedStats = new StringBuilder(64);
        }
        mRecordedStats.Append(string.Format(format, args));
        mRecordedStats.Append(" ");
    }

    public void StatRecordLine(string format, params object[] args)
    {
        if (mRecordedStats == null)
        {
            mRecordedStats = new StringBuilder(64);
        }
        mRecordedStats.Append(string.Format(format, args));
        mRecordedStats.Append("\n~Cw~");
    }

    /// <summary>
    /// Null when nothing was ever recorded, and an empty string after a clear.
    /// </summary>
    public string StatsGetString()
    {
        return mRecordedStats != null ? mRecordedStats.ToString() : null;
    }

    /// <summary>
    /// Setting Length to zero empties the text but keeps the allocated capacity for the next tick.
    /// </summary>
    public void StatsClear()
    {
        if (mRecordedStats == null)
        {
            mRecordedStats = new StringBuilder(64);
        }
        mRecordedStats.Length = 0;
    }

    private static void SpawnEnemiesCB(string[] parameters)
    {
        SpawnEntities(parameters, true);
    }

    private static void SpawnEntitiesCB(string[] parameters)
    {
        SpawnEntities(parameters, false);
    }

    /// <summary>
    /// Parses keyword/value tokens, matching keywords case-insensitively; each keyword consumes its
    /// values through ++i, so a keyword without enough following tokens throws
    /// IndexOutOfRangeException and an unknown keyword throws. A failed Count parse leaves count 0,
    /// which still spawns one entity.
    /// </summary>
    private static void SpawnEntities(string[] parameters, bool enemyOnly)
    {
        int count = 1;
        Vector2 pos = new Vector2(256, 256);
        bool randomPos = true;
        string type = null;
        Team team = null;
        Attributes attribs = new Attributes(0.5f, 0.5f, 0.5f);
        bool copyAttribs = true;
        Colony colony = null;
        string label = null;
        bool useGroup = false;
        string name = null;

        for (int i = 0; i < parameters.Length; ++i)
        {
            string param = parameters[i];

            if (string.Compare(param, "Type", true) == 0)
            {
                type = parameters[++i];
            }
            else if (string.Compare(param, "Count", true) == 0)
            {
                int.TryParse(parameters[++i], out count);
            }
            else if (string.Compare(param, "Position", true) == 0)
            {
                float.TryParse(parameters[++i], out pos.x);
                float.TryParse(parameters[++i], out pos.y);
                randomPos = false;
            }
            else if (string.Compare(param, "Team", true) == 0)
            {
                team = Team.GetTeam(parameters[++i]);
            }
            else if (string.Compare(param, "Attributes", true) == 0)
            {
                float.TryParse(parameters[++i], out attribs.energy);
                float.TryParse(parameters[++i], out attribs.strength);
                float.TryParse(parameters[++i], out attribs.speed);
                copyAttribs = false;
            }
            else if (string.Compare(param, "Colony", true) == 0)
            {
                colony = Colony.GetColony(parameters[++i]);
            }
            else if (string.Compare(param, "Label", true) == 0)
            {
                label = parameters[++i];
            }
            else if (string.Compare(param, "Group", true) == 0)
            {
                useGroup = bool.Parse(parameters[++i]);
            }
            else if (string.Compare(param, "Name", true) == 0)
            {
                name = parameters[++i];
            }
            else
            {
                throw new Exception("SpawnEntities:: Unknown Parameter:" + param);
            }
        }

        // Throws only when there is no type, no colony and no explicit position.
        if (type == null && colony == null)
        {
            if (randomPos)
            {
                throw new Exception("SpawnEntities: Missing Type or Position parameter or Colony not specified");
            }
        }

        // A colonised colony accepts no enemy spawns: SpawnEnemies calls and explicit non-player
        // teams both return without spawning.
        if (colony != null && colony.mColonised)
        {
            if (enemyOnly || (team != null && !team.IsPlayer))
            {
                return;
            }
        }

        // With no team or colony given, the colony containing the position is used, otherwise the
        // team is grey; a random default position is looked up this way too.
        if (team == null && colony == null)
        {
            colony = Colony.GetColony(pos);
            if (colony == null)
            {
                team = Team.Grey;
            }
        }

        AIGroup aiGroup = null;

        // Colony spawns share the colony's AI group for the prototype, inherit colony attributes
        // unless Attributes was given, and pick an empty colony spot unless Position was given.
        if (colony != null)
        {
            if (useGroup)
            {
                Mob prototype;
                App.sMobPrototypeManager.GetPrototype(type, out prototype);
                if (prototype == null)
                {
                    throw new Exception("SpawnEntities: Type not defined in Mobs.cfg: " + type);
                }

                aiGroup = colony.GetGroup(prototype);
            }

            if (copyAttribs)
            {
                attribs = colony.mAttributes;
            }
            if (randomPos)
            {
                pos = colony.GetEmptySpace();
            }
        }
        else if (useGroup)
        {
            aiGroup = new AIGroup();
        }

        // Runs at least once, so a count of zero or below still creates one entity.
        do
        {
            Entity newEntity = (Entity)App.sMobManager.Create(type);
			if (name != null) {
				newEntity.Name = name;
			}
            newEntity.Activate(attribs, pos, colony, team);

            // Activation can trash the new entity, in which case it is neither labelled, grouped
            // nor used to place the next spawn.
            if (!newEntity.IsTrashed)
            {
                newEntity.Label = label;

                if (useGroup)
                {
                    aiGroup.Add(newEntity);
                }

                // Tries up to 10 offsets within two radii on each axis of the previous position,
                // accepting the first outside scenery and, for colony spawns, inside the colony;
                // if all fail the next entity spawns at the same spot.
                if (count > 1)
                {
                    const int maxAttempts = 10;
                    int attempts = maxAttempts;
                    while (attempts-- > 0)
                    {
                        // Find a empty space next to the previous spawned entity
                        Vector2 newPos = pos;
                        newPos.x += App.sRandom.Range(-newEntity.Radius, newEntity.Radius) * 2;
                        newPos.y += App.sRandom.Range(-newEntity.Radius, newEntity.Radius) * 2;

                        float clearance = 0;
                        if (!DistanceField.IsInScenery(newPos, clearance))
                        {
                            if (colony == null || colony.IsInColony(newPos))
                            {
                                pos = newPos;
                                break;
                            }
                        }
                    }
                }
            }
        }
        while (--count > 0);
    }

    /// <summary>
    /// Falloff distance is the entity radius plus half the screen height in world units. Distance
    /// is divided by it and clamped to at least 1, so within that distance volume is 1 - Log(1) =
    /// 1, falling as distance grows and clamped at 0. Pan compares the horizontal offset to the
    /// radial screen region's diameter, clamps it to [-1, 1] and negates it because dir points from
    /// entity to camera.
    /// </summary>
    public virtual void GetSoundParameters(out float volume, out float pan)
    {
        Vector2 dir = App.sGame.mCamera.mPosition - mPosition;
        float falloffDist = mRadius + (App.sGame.mCamera.PixelToWorld(App.sScreenRect.Height) / 2.0f);

        float dist = dir.magnitude;
        dist /= falloffDist;

        const float sqrFalloffStart = 1.0f;
        dist = Math.Max(dist, sqrFalloffStart);

        volume = Math.Max(1.0f - TTMathf.Log(dist * dist), 0.0f);
        pan = dir.x / (App.sGame.mCamera.mScreenRegionRadial.Radius * 2.0f);
        pan = TTMathf.Clamp(pan, -1.0f, 1.0f);
        pan = -pan;
    }
}
