/*
 * Runs the in-world mob for an artifact through its states. A Free mob sits still until the player
 * ship overlaps it and captures it. A Captured mob flies toward the tip of an assigned tree and is
 * handed to the player state on arrival. An Equipped mob uses separate sprites, behaviours and
 * movement limits, with another set once the artifact is activated. Mob and Artifact point at each
 * other through mArtifact and mArtifact.mMob, which are linked in DoActivation and unlinked in
 * OnTrash; health is stored back on the artifact so it survives respawning.
 */
using System;
using ZalsaLix;
using Tuna;

public class ArtifactMob : Vehicle
{
    /// <summary>
    /// Created by InitialiseLevel and set to null by CleanUpLevel; DoActivation adds to it, so mobs
    /// can only be activated between those two calls.
    /// </summary>
    public static AIGroup sArtifactGroup;

    public string SpriteCaptured { get; set; }
    public string SpriteEquipped { get; set; }
    public string SpriteActivated { get; set; }
    public string BehaviourEquipped { get; set; }
    public string TargetBehaviourEquipped { get; set; }
    public string BehaviourActivated { get; set; }
    public string TargetBehaviourActivated { get; set; }
    public float EquippedSpeed { get; set; }
    public float EquippedAcceleration { get; set; }
    public float EquippedDragBaseline { get; set; }
    public string SfxCollected { get; set; }
    public string SfxCaptured { get; set; }

    public Artifact mArtifact;
    /// <summary>
    /// Set when a Free, non-activated artifact spawns inside a colony that isn't the player's,
    /// which tints its sprite red. EntityUpdate then re-dirties the sprite whenever the mob has no
    /// colony or the player's colony.
    /// </summary>
    private bool mUnavailable;

    /// <summary>
    /// Chase target for Companion and LaserMine, picked by FindTarget and cleared by
    /// OnEntityDeadOrTrashedListener when that entity dies or is trashed.
    /// </summary>
    private Entity mTarget;
    /// <summary>
    /// Records whether the last Fungus or LaserMine attack tick hit something. Start/stop events
    /// fire only when this changes, and OnTrash sends the stop event if it is still set.
    /// </summary>
    private bool mWasAttacking;


    public override bool IsArtifact
    {
        get { return true; }
    }

    public override bool IsTargetable
    {
        // Targetable only while active, activated, and flagged as either Target or PriorityTarget.
        get { return IsActive && mArtifact.mActivated && (mArtifact.Target || mArtifact.PriorityTarget); }
    }


    public override Entity Target
    {
        get { return mTarget; }
    }


    public static void InitialiseLevel()
    {
        sArtifactGroup = new AIGroup();
    }

    public static void CleanUpLevel()
    {
        sArtifactGroup = null;
    }


    public override void CloneConfiguration(Mob mob)
    {
        base.CloneConfiguration(mob);

        ArtifactMob clone = (ArtifactMob)mob;
        // Each unset sprite or behaviour falls back along a chain, read from the clone's
        // already-resolved values. Captured falls back to the base Sprite, equipped to captured,
        // and activated to equipped. With only SpriteCaptured set, all three states use that
        // sprite; behaviours chain from Behaviour and TargetBehaviour in the same way.
        clone.SpriteCaptured = SpriteCaptured != null ? SpriteCaptured : this.Sprite;
        clone.SpriteEquipped = SpriteEquipped != null ? SpriteEquipped : clone.SpriteCaptured;
        clone.SpriteActivated = SpriteActivated != null ? SpriteActivated : clone.SpriteEquipped;
        clone.BehaviourEquipped = BehaviourEquipped != null ? BehaviourEquipped : this.Behaviour;
        clone.TargetBehaviourEquipped = TargetBehaviourEquipped != null ? TargetBehaviourEquipped : this.TargetBehaviour;
        clone.BehaviourActivated = BehaviourActivated != null ? BehaviourActivated : clone.BehaviourEquipped;
        clone.TargetBehaviourActivated = TargetBehaviourActivated != null ? TargetBehaviourActivated : clone.TargetBehaviourEquipped;
        clone.EquippedSpeed = EquippedSpeed;
        clone.EquippedAcceleration = EquippedAcceleration;
        clone.EquippedDragBaseline = EquippedDragBaseline;
        clone.SfxCollected = SfxCollected;
        clone.SfxCaptured = SfxCaptured;
    }


    /// <summary>
    /// Spawns on the "Artifacts" team with no colony and, unlike the overload below, activates
    /// without checking the artifact's state.
    /// </summary>
    public void Activate(Attributes attributes, Vector2 atPosition)
    {
        Team team = Team.GetTeam("Artifacts");
        if (DistanceField.IsInScenery(atPosition, 0.0f))
        {
            // Only logs; the mob still spawns at the scenery position.
            TTDebug.Error("Artifact in scenery:" + mTypeName + " " + atPosition.x + "," + atPosition.y);
        }
        Activate(attributes, atPosition, 0.0f, (Colony)null, team);

        // The artifact's key is mTypeName without its first eight characters; mArtifact stays null
        // if no artifact has that name.
        App.sArtifactManager.GetArtifact(mTypeName.Substring(8), out mArtifact);
        DoActivation();
    }

    public override void Activate(Attributes attributes, Vector2 atPosition, Colony colony, Team team)
    {
        Activate(attributes, atPosition, 0.0f, colony, team);
        if (DistanceField.IsInScenery(atPosition, 0.0f))
        {
            TTDebug.Error("Artifact in scenery:" + mTypeName + " " + atPosition.x + "," + atPosition.y);
        }
        App.sArtifactManager.GetArtifact(mTypeName.Substring(8), out mArtifact);

        // no more than one instance equipped at a time
        if (mArtifact.mState != Artifact.ArtifactStates.Free)
        {
            mArtifact = null; // Clear Artifact before Trashing to avoid NullRef in OnTrash
            Trash();
        }
        else
        {
            DoActivation();
        }
    }

    public void DoActivation()
    {
        // Links the artifact to this mob, joins the group, resets per-spawn state, and applies
        // state-dependent settings before health is configured.
        mArtifact.mMob = this;

        sArtifactGroup.Add(this);

        mUnavailable = false;
        mTarget = null;
        mWasAttacking = false;

        // Applies the current state's sprite def first, so the red-tint branch below edits the
        // sprite instance for that state.
        UpdateSettings();

        if (mArtifact.mActivated)
        {
            // ask the artifact for our current health value...we store this there so we can
            // remember the damage we've taken between deactivating and reactivating
            mHealthMax = Entity.PowerRule(mAttributes.energy, mArtifact.HealthRange, mArtifact.HealthPowerRule);
            // A negative stored health means full health. For example, with mHealthMax 50 a stored
            // -1 starts the mob at 50, while a stored 12 starts it at 12. OnTrash writes back only
            // positive health.
            if (mArtifact.mHealth < 0.0f)
            {
                mHealth = mHealthMax;
            }
            else
            {
                mHealth = mArtifact.mHealth;
            }

            switch (mArtifact.mType)
            {
                case Artifact.ArtifactTypes.Avoid:
                case Artifact.ArtifactTypes.Bomb:
                case Artifact.ArtifactTypes.Shield:
                case Artifact.ArtifactTypes.StasisBomb:
                case Artifact.ArtifactTypes.Fungus:
                case Artifact.ArtifactTypes.Pacifier:
                case Artifact.ArtifactTypes.Invisibility:
                    {
                        // These types stay unrotated while activated.
                        Rotateable = false;
                        break;
                    }

                case Artifact.ArtifactTypes.Companion:
                case Artifact.ArtifactTypes.LaserMine:
                    {
                        // Listens to every entity's death and trash so mTarget can be dropped when
                        // that entity disappears.
                        TTEventManager.AddListener("OnEntityDeath", OnEntityDeadOrTrashedListener, this);
                        TTEventManager.AddListener("OnEntityTrash", OnEntityDeadOrTrashedListener, this);
                        break;
                    }
            }
        }
        else
        {
            mHealth = mHealthMax = 0.0f;

            if ((mArtifact.mState == Artifact.ArtifactStates.Free)
            &&  (mParentColony != null)
            &&  (!mParentColony.IsPlayer))
            {
                mUnavailable = true;
                // Builds the sprite instance now and clears the dirty flag, so the red tint
                // written below stays until EntityUpdate marks the sprite dirty again.
                mSpriteDef.ProcessSpriteInstance(mSpriteInstance, mAttributes, mTeamColours);
                mSpriteInstanceDirty = false;
                for (int layer = 0; layer < mSpriteInstance.mRawLayers.Length; ++layer)
                {
                    SpriteInstance.RawLayer rl = mSpriteInstance.mRawLayers[layer];
                    for (int el = 0; el < rl.mActiveElementsCount; ++el)
                    {
                        SpriteInstance.RawElement element = rl.mRawElements[el];
                        element.mColour1 = Color.red;
                        element.mColour2 = Color.red;
                    }
                }
                SpriteInstance.RawLayer glow = mSpriteInstance.GetRawLayer("Glow");
                SpriteInstance.RawElement glowElement = mSpriteInstance.GetRawElement(glow, "Glow_1");
                glowElement.mColour1 = new Color(0.59f, 0.0f, 0.0f, 0.2f);
                glowElement.mColour2 = glowElement.mColour1;
            }
        }
    }


    protected override void OnTrash()
    {
        // Deactivate runs while the mob is still linked to its artifact.
        if (mArtifact != null)
        {
            mArtifact.Deactivate();
        }

        // Sends the type's stop event if the mob was still attacking, matching the start event
        // sent in the update methods.
        if (mWasAttacking)
        {
            mWasAttacking = false;
            switch (mArtifact.mType)
            {
                case Artifact.ArtifactTypes.Fungus:
                    TTEventManager.BroadcastEvent("FungusShootStop", this);
                    break;

                case Artifact.ArtifactTypes.LaserMine:
                    TTEventManager.BroadcastEvent("ArtifactLaserMineShootStop", this);
                    break;
            }
        }

        if (mArtifact != null)
        {
            // A mob trashed at zero or lower health leaves the artifact's previously stored health
            // unchanged.
            if (mHealth > 0.0f)
            {
                mArtifact.mHealth = mHealth;
            }
            // Breaking both links lets a later spawn pass the Free check and link a new mob.
            mArtifact.mMob = null;
            mArtifact = null;
        }

        mTarget = null;
        mTargetArtifactTree = null;

        base.OnTrash();
    }



    public override void EntityUpdate(float time)
    {
        if (mArtifact.mActivated)
        {
            // Attached artifacts snap to the player ship each frame. Fixed ones add the offset as
            // it is; others rotate it by the ship's visible pitch. For example, pitch π/2 with
            // offset (1,0) gives (cos·1 − sin·0, sin·1 + cos·0) = (0,1).
            if (mArtifact.AttachedToPlayer)
            {
                float pitch = App.sGame.mPlayerShip.VisiblePitch;
                Vector2 offset = mArtifact.PlayerOffset;

                Vector2 newPos;
                if (mArtifact.FixedPosition)
                {
                    newPos = App.sGame.mPlayerShip.mPosition + offset;
                }
                else
                {

                    newPos = App.sGame.mPlayerShip.mPosition + new Vector2(
                        (TTMathf.Cos(pitch) * offset.x) + (-TTMathf.Sin(pitch) * offset.y),
                        (TTMathf.Sin(pitch) * offset.x) + (TTMathf.Cos(pitch) * offset.y));
                }
                mPosition = newPos;
                // The position is written directly here, so the bounding region is flagged for
                // recomputation.
                mBoundingRegionDirty = true;
            }
            switch (mArtifact.mType)
            {
                // Shield, Pacifier and unlisted types have no per-frame logic of their own.
                case Artifact.ArtifactTypes.Shield:
                case Artifact.ArtifactTypes.Pacifier:
                    break;

                case Artifact.ArtifactTypes.Fungus:
                    UpdateFungus(time);
                    break;

                case Artifact.ArtifactTypes.Defender:
                    UpdateDefender(time);
                    break;

                case Artifact.ArtifactTypes.Companion:
                    UpdateCompanion(time);
                    break;

                case Artifact.ArtifactTypes.LaserMine:
                    UpdateLaserMine(time);
                    break;
            }
        }

        // Skips the base update and the state logic once the mob has been trashed.
        if (IsTrashed)
        {
            return;
        }

        base.EntityUpdate(time);

        if (mArtifact.mState == Artifact.ArtifactStates.Free)
        {
            if (mParentColony == null || mParentColony.IsPlayer)
            {
                if (mUnavailable)
                {
                    // Re-dirtying rebuilds the sprite without the red tint applied in
                    // DoActivation.
                    mSpriteInstanceDirty = true;
                }
                // test for player collision
                Vector2 delta = App.sGame.mPlayerShip.mPosition - mPosition;
                // The overlap test compares the squared distance with the sum of the squared
                // radii, so no square root is taken. For example, radii 3 and 4 give 25, which
                // triggers below a distance of 5.
                float distSqr = delta.sqrMagnitude;
                float radiiSqr = (mRadius * mRadius) + (App.sGame.mPlayerShip.mRadius * App.sGame.mPlayerShip.mRadius);
                if ((distSqr < radiiSqr) && App.sGame.mPlayerShip.IsAlive)
                {
                    App.sPlayerState.CaptureArtifact(mArtifact);
                    if (!string.IsNullOrEmpty(SfxCollected))
                    {
                        App.sSoundManager.Play(SfxCollected, 1.0f, 0.0f, false, false);
                    }
                }
            }
        }
        else if (mArtifact.mState == Artifact.ArtifactStates.Captured)
        {
            if (App.sGame.mPlayerShip.IsAlive)
            {
                if (mTargetArtifactTree != null)
                {
                    FloraLeaf tip = mTargetArtifactTree.mHeadLeaf;
                    Vector2 target = tip.mStartPosition;
                    // The target is the head leaf's start position, offset along the leaf's angle
                    // by its attachment point scaled by growth. A half-grown leaf therefore uses
                    // half the offset.
                    float angle = tip.mSpriteDef.AttachmentAngle + tip.mCurrentAngle;
                    Vector2 up = new Vector2(TTMathf.Cos(angle), TTMathf.Sin(angle));
                    Vector2 side = new Vector2(-up.y, up.x);
                    float growth = tip.mCurrentLength / tip.mTargetLength;
                    target -= up * -tip.mSpriteInstance.mAttachmentPoint.x * growth;
                    target -= side * tip.mSpriteInstance.mAttachmentPoint.y * growth;

                    Vector2 delta = target - mPosition;
                    float distSqrd = delta.sqrMagnitude;

                    // Inside CollectDistance the artifact is released, announced and given to the
                    // player, and the method returns before the debug stats. Otherwise the
                    // velocity is pointed at the target.
                    if (distSqrd < (App.sArtifactManager.CollectDistance * App.sArtifactManager.CollectDistance))
                    {
                        // add an info message to the hud message queue
                        App.sPlayerState.ReleaseArtifact(mArtifact);
                        HudManager.AddArtifactInfo(mArtifact.mName);
                        App.sParticleManager.AddParticleBurstSmall(mPosition, this.Team , IsOnScreen(false));
                        App.sPlayerState.GiveArtifact(mArtifact);
                        if (!string.IsNullOrEmpty(SfxCaptured))
                        {
                            App.sSoundManager.Play(SfxCaptured, 1.0f, 0.0f, false, false);
                        }
                        return;
                    }
                    else
                    {
                        // The FastSqr result on the squared distance is used as the length, making
                        // delta a unit vector; for example, (3,4) becomes (0.6,0.8) before scaling
                        // by CollectSpeed.
                        float dist = TTUtils.FastSqr(distSqrd);
                        delta /= dist;
                        mVelocity = delta * App.sArtifactManager.CollectSpeed;
                    }
                }
            }
            else
            {
                // A captured artifact is released if the player ship is not alive.
                App.sPlayerState.ReleaseArtifact(mArtifact);
            }
        }

        if (App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Artifacts)
        {
            StatRecord("{0}", Enum.GetName(typeof(Artifact.ArtifactTypes), mArtifact.mType));
            if (mArtifact.mActivated && mArtifact.mTime >= 0.0f)
            {
                StatRecord(" ~Cg~Time:~Cw~{0,2:F2}", mArtifact.mTime);
            }
            StatRecordLine("");
        }
    }



    public override void Render()
    {
        // Only activated artifacts change their visuals here.
        if (mArtifact.mActivated)
        {
            bool updateSpriteColours = false;
            bool updateSpriteTransform = false;
            bool updateRadius = false;
            switch (mArtifact.mType)
            {
                case Artifact.ArtifactTypes.Bomb:
                case Artifact.ArtifactTypes.StasisBomb:
                case Artifact.ArtifactTypes.Fungus:
                case Artifact.ArtifactTypes.Pacifier:
                    updateSpriteTransform = true;
                    break;

                case Artifact.ArtifactTypes.Shield:
                    updateSpriteColours = true;
                    updateRadius = true;
                    break;

                case Artifact.ArtifactTypes.Avoid:
                    updateRadius = true;
                    break;
            }

            if (updateSpriteTransform)
            {
                SpriteInstance.RawElement timer = mSpriteInstance.GetRawLayerElement("Timer", "Timer_1");
                float startSize = timer.mElement.WidthBase;
                // The timer element shrinks linearly as mTime falls. With startSize 2, Timer 10
                // and mTime 5, the radius is (0.2 + 1.8·0.5)/2 = 0.55; at mTime 0 it is 0.1.
                timer.mRadius = (0.2f + ((startSize - 0.2f) * (mArtifact.mTime / mArtifact.Timer))) / 2.0f;
            }
            else if (updateSpriteColours)
            {
                // The missing-health fraction is squared and scaled by 0.9. At half health this
                // adds 0.225 of red and scales the base colour by 0.775; at full health the
                // colours are unchanged.
                float healthAmount = 1.0f - (mHealth / mHealthMax);
                healthAmount *= healthAmount;
                healthAmount *= 0.9f;

                Color damageColour = Color.red * healthAmount;

                float newLerp = 1.0f - healthAmount;

                SpriteInstance.RawLayer mainLayer = mSpriteInstance.GetRawLayer("Main");
                SpriteInstance.RawElement mainElement = mSpriteInstance.GetRawElement(mainLayer, "Main_1");
                mainElement.mColour1 = mainElement.mElement.Colour1.GetColour(mTeamColours) * newLerp + damageColour;

                SpriteInstance.RawLayer glowLayer = mSpriteInstance.GetRawLayer("Glow");
                SpriteInstance.RawElement glowElement = mSpriteInstance.GetRawElement(glowLayer, "Glow_1");
                glowElement.mColour1 = glowElement.mElement.Colour1.GetColour(mTeamColours) * newLerp + damageColour;
            }

            if (updateRadius)
            {
                // Scale follows the larger of the player ship's two clip-region radii.
                Scale = TTMathf.Max(App.sGame.mPlayerShip.mClipRegion.mRadius.x, App.sGame.mPlayerShip.mClipRegion.mRadius.y);
            }
        }
        base.Render();
    }

    /// <summary>
    /// Holds the tree a captured artifact flies toward. UpdateSettings clears it for the Free and
    /// Equipped states, and OnTrash also clears it.
    /// </summary>
    private Flora mTargetArtifactTree;
    public void SetArtifactTree(Flora tree)
    {
        mTargetArtifactTree = tree;
    }


    public void UpdateFungus(float time)
    {
        // On a hit, AttackTimer is added so any overshoot carries over; for example, -0.02 with
        // AttackTimer 1 becomes 0.98. On a miss the timer resets to ThinkTimer.
        mAttackTime -= time;
        if (mAttackTime < 0.0f)
        {
            bool attacks = false;
            if (!(App.sDebugGameOptions.Peacetime))
            {
                float rangeSqr = mAttackRange * mAttackRange;
                FloraLeaf target = (FloraLeaf)FindAttackTarget(mPosition, rangeSqr, Entity.TargetOptions.DefenseLeaves);
                if (target != null)
                {
                    attacks = true;
                    target.mParent.HitBy(mPosition - target.GetTargettingPosition(), 1.0f);
                    // Infects the leaf's flora for the artifact's Effect_Timer and hits the parent
                    // with a fixed 1.0 instead of mAttackDamage.
                    target.mFlora.Infect(mArtifact.Effect_Timer);
                    App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, target);
                }
            }

            // Start and stop events fire only on a change between attacking and idle.
            if (attacks && (!mWasAttacking))
            {
                mWasAttacking = true;
                TTEventManager.BroadcastEvent("FungusShootStart", this);
            }
            else if ((!attacks) && mWasAttacking)
            {
                mWasAttacking = false;
                TTEventManager.BroadcastEvent("FungusShootStop", this);
            }

            if (attacks)
            {
                mAttackTime += AttackTimer;
            }
            else
            {
                mAttackTime = ThinkTimer;
            }
        }
    }



    public void UpdateDefender(float time)
    {
        mAttackTime -= time;
        if (mAttackTime < 0.0f)
        {
            bool attacks = false;
            // Attacks only when the PlayerTargetEnemies flag is set, outside peacetime.
            if ((!(App.sDebugGameOptions.Peacetime)) && ((bool)App.sStateManager.Get(StateManager.StateID.PlayerTargetEnemies)))
            {
                float rangeSqr = mAttackRange * mAttackRange;
                Entity target = (Entity)FindAttackTarget(mPosition, rangeSqr, Entity.TargetOptions.AllBasicNonFlora);
                if (target != null)
                {
                    attacks = true;
                    Explosive droid = (Explosive)(App.sMobManager.Create("DefenderMissile"));
                    droid.Activate(mAttributes, mPosition, 3.1415927f, null, Team);
                    droid.SetTarget(target);
                    // Gives the missile an attack range 1.1 times this mob's range.
                    droid.mAttackRange = mAttackRange * 1.1f;
                    float  vol, pitch;
                    GetSoundParameters(out vol, out pitch);
                    App.sSoundManager.Play("MissileLaunch", vol, pitch , false, false);
                }
            }
            if (attacks)
            {
                mAttackTime += AttackTimer;
            }
            else
            {
                mAttackTime = ThinkTimer;
            }
        }
    }



    public void UpdateCompanion(float time)
    {
        if (mThink)
        {
            // The chase target is revalidated only on think ticks, separate from the attack below,
            // which searches again from the muzzle.
            if ((mTarget == null) || !CheckTargetValid())
            {
                FindTarget();
            }
        }

        mAttackTime -= time;
        if (mAttackTime < 0.0f)
        {
            bool attacks = false;
            if ((!App.sDebugGameOptions.Peacetime) && (bool)App.sStateManager.Get(StateManager.StateID.PlayerTargetEnemies))
            {
                float rangeSqr = mAttackRange * mAttackRange;

                // find the muzzle
                Vector2 fg = new Vector2(0.5f, 0.7f);
                SpriteInstance.RawLayer muzzle = mSpriteInstance.GetRawLayer("Nose");

                // Shots come from the Nose layer's first element when the sprite has that layer,
                // and from the mob's position otherwise.
                Vector2 sourcePos = muzzle != null ? mSpriteInstance.GetTransformedPoint(muzzle.mRawElements[0], fg, mPosition, Scale, VisiblePitch) : mPosition;

                Entity target = (Entity)FindAttackTarget(sourcePos, rangeSqr, Entity.TargetOptions.AllBasicNonFlora);
                if (target != null)
                {
                    attacks = true;
                    target.AttackedBy(this, mAttackDamage);
                    if (muzzle != null)
                    {
                        App.sParticleManager.AddPulseLaser(this, muzzle.mRawElements[0], fg, target);
                    }
                    else
                    {
                        App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, target);
                    }
                    App.sSoundManager.Play("PlayerAttack", 1.0f, 0.0f, false, false);
                }
            }
            if (attacks)
            {
                mAttackTime += AttackTimer;
            }
            else
            {
                mAttackTime = ThinkTimer;
            }
        }
    }

    public void UpdateLaserMine(float time)
    {
        if (mThink)
        {
            if ((mTarget == null) || !CheckTargetValid())
            {
                FindTarget();
            }
        }

        mAttackTime -= time;
        if (mAttackTime < 0.0f)
        {
            bool attacks = false;

            // Both conditions below test PlayerTargetEnemies, so the mask is non-empty exactly
            // when that flag is set.
            Entity.TargetOptions targets = Entity.TargetOptions.None;
            if ((bool)App.sStateManager.Get(StateManager.StateID.PlayerTargetEnemies))
            {
                targets |= Entity.TargetOptions.AllBasicNonFlora;
            }

            if ((!App.sDebugGameOptions.Peacetime)
            &&  ((bool)App.sStateManager.Get(StateManager.StateID.PlayerTargetEnemies))
            &&  (targets != Entity.TargetOptions.None))
            {
                float rangeSqr = mAttackRange * mAttackRange;

                // find the muzzle
                Vector2 fg = new Vector2(0.5f, 0.7f);
                SpriteInstance.RawLayer petals = mSpriteInstance.GetRawLayer("Petals");
                // Each active Petals element searches and fires on its own, so one tick can hit
                // several targets.
                for (int i = 0; i < petals.mActiveElementsCount; ++i)
                {
                    Vector2 sourcePos = mSpriteInstance.GetTransformedPoint(petals.mRawElements[i], fg, mPosition, Scale, VisiblePitch);
                    object potTarget = FindAttackTarget(sourcePos, rangeSqr, targets);
                    if (potTarget != null)
                    {
                        attacks = true;
                        // A leaf result damages its parent and its flora; any other result is cast
                        // to Entity.
                        FloraLeaf asLeaf = potTarget as FloraLeaf;
                        if (asLeaf != null)
                        {
                            asLeaf.mParent.HitBy(sourcePos - asLeaf.GetTargettingPosition(), mAttackDamage);
                            asLeaf.mFlora.AttackedBy(this, mAttackDamage);
                            App.sParticleManager.AddPulseLaser(this, petals.mRawElements[i], fg, asLeaf);
                        }
                        else
                        {
                            Entity target = (Entity)potTarget;
                            target.AttackedBy(this, mAttackDamage);
                            App.sParticleManager.AddPulseLaser(this, petals.mRawElements[i], fg, target);
                        }
                    }
                }
            }

            if (attacks && (!mWasAttacking))
            {
                mWasAttacking = true;
                TTEventManager.BroadcastEvent("ArtifactLaserMineShootStart", this);
            }
            else if ((!attacks) && mWasAttacking)
            {
                mWasAttacking = false;
                TTEventManager.BroadcastEvent("ArtifactLaserMineShootStop", this);
            }

            if (attacks)
            {
                mAttackTime += AttackTimer;
            }
            else
            {
                mAttackTime = ThinkTimer;
            }
        }
    }


    private bool CheckTargetValid()
    {
        // The chase range is the steering far boundary, squared to match the squared distance it
        // is compared with.
        float mMaxChaseRange = mTargetSteering.SteerEntity.FarBoundary;
        mMaxChaseRange *= mMaxChaseRange;
        if (mTarget.IsTargetable && (mTarget.Team != this.Team))
        {
            if ((mTarget.mPosition - mPosition).sqrMagnitude <= mMaxChaseRange)
            {
                // Line of sight is checked only when this mob requires it.
                if ((!LineOfSight) || DistanceField.LineOfSight(mPosition, mTarget.mPosition))
                {
                    return true;
                }
            }
        }
        return false;
    }


    private void FindTarget()
    {
        float mMaxChaseRange = mTargetSteering.SteerEntity.FarBoundary;
        mMaxChaseRange *= mMaxChaseRange;

        // Picks a target within the same squared far-boundary range that CheckTargetValid uses.
        mTarget = (Entity)FindAttackTarget(mPosition, mMaxChaseRange, Entity.TargetOptions.AllBasicNonFlora);
    }



    /// <summary>
    /// Artifact mobs ignore colonisation, stasis and pacification, because these overrides do
    /// nothing.
    /// </summary>
    public override void OnColonised()
    {
    }

    public override void Die(bool exploded = false, bool trash = true, bool quietly = false)
    {
        // Deactivates the artifact before the base death handling runs.
        mArtifact.Deactivate();
        base.Die(exploded, trash, quietly);
    }

    public override void EnterStasis(float time)
    {
    }

    public override void EnterPacified(float time, float attackMulti, float speedMulti)
    {
    }


    /// <summary>
    /// Applies the sprite, behaviours and rotation for the current state. Free mobs are halted with
    /// behaviour off. Free and Captured use the baseline movement limits, and Equipped uses the
    /// Equipped* values.
    /// </summary>
    public void UpdateSettings()
    {
        if (mArtifact == null)
        {
            return;
        }

        switch (mArtifact.mState)
        {
            case Artifact.ArtifactStates.Free:
                SetSpriteDef(Sprite, true);
                SetBehaviour(App.sBehaviourManager.GetBehaviour(Behaviour));
                SetTargetBehaviour(App.sBehaviourManager.GetBehaviour(TargetBehaviour));
                mSpeed = 0.0f;
                mVelocity = Vector2.zero;
                mBehaviourEnabled = false;
                mTargetArtifactTree = null;
                Rotateable = false;
                break;

            case Artifact.ArtifactStates.Captured:
                SetSpriteDef(SpriteCaptured, true);
                SetBehaviour(App.sBehaviourManager.GetBehaviour(Behaviour));
                SetTargetBehaviour(App.sBehaviourManager.GetBehaviour(TargetBehaviour));
                mBehaviourEnabled = true;
                Rotateable = false;
                break;

            case Artifact.ArtifactStates.Equipped:
                mTargetArtifactTree = null;
                if (mArtifact.mActivated)
                {
                    SetSpriteDef(SpriteActivated, true);
                    SetBehaviour(App.sBehaviourManager.GetBehaviour(BehaviourActivated));
                    SetTargetBehaviour(App.sBehaviourManager.GetBehaviour(TargetBehaviourActivated));
                    mBehaviourEnabled = true;
                    // An activated equipped mob takes its rotation from the prototype.
                    Rotateable = ((Entity)mPrototype).Rotateable;
                }
                else
                {
                    SetSpriteDef(SpriteEquipped, true);
                    SetBehaviour(App.sBehaviourManager.GetBehaviour(BehaviourEquipped));
                    SetTargetBehaviour(App.sBehaviourManager.GetBehaviour(TargetBehaviourEquipped));
                    mBehaviourEnabled = true;
                    Rotateable = false;
                }
                break;
        }

        if ((mArtifact.mState == Artifact.ArtifactStates.Free) || (mArtifact.mState == Artifact.ArtifactStates.Captured))
        {
            mSpeedMaxTarget = mSpeedMaxBaseline;
            mAccelerationMaxCurrent = AccelerationMaxBaseline;
            mDrag = DragBaseline;
        }
        else
        {
            mSpeedMaxTarget = EquippedSpeed;
            mAccelerationMaxCurrent = EquippedAcceleration;
            mDrag = EquippedDragBaseline;
        }
    }



    private void OnEntityDeadOrTrashedListener(string ev, object sender, object[] data)
    {
        // Drops the target only when it is the entity that died or was trashed.
        if (mTarget == (Entity)sender)
        {
            mTarget = null;
        }
    }
}
