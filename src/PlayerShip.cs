/*
 * Models the player's flying ship, a Vehicle that the game drives once per frame through
 * EntityUpdate, with Update turning mouse or virtual-pad input into a steering target.
 * EntityUpdate regenerates health, raises and clears the low-health warning, moves banked energy
 * into a friendly terraform tree, hands captured artifacts to a nearby friendly artifact tree,
 * fires through TryAttack and counts down the timed pickup. AddPickup and RemoveCurrentPickup keep
 * one pickup at a time and keep the bar-overlay counter and overlay sprite in step with it.
 * Activate must run before EntityUpdate because it creates the Selection and bar-overlay sprite
 * those steps use. OnTrash and Die undo that registration and broadcast a matching stop event for
 * each start event still open.
 */
using System;
using System.Collections.Generic;

using ZalsaLix;

using Tuna;

public class PlayerShip : Vehicle
{
    #region Members
    /// <summary>
    /// Thrust value seen in the previous ProcessInputVirtualPad call; a zero here marks the frame
    /// when the thrust press begins, which re-anchors the pad.
    /// </summary>
    public float mLastThrust = 0;
    /// <summary>
    /// Screen position where the current thrust press began; the virtual pad is centred on it.
    /// </summary>
    public Vector2 mVirtualPadPosition;
    /// <summary>
    /// Raw stick offset from the pad centre, set by input and then turned into a screen position in
    /// place by Render.
    /// </summary>
    public Vector2 mVirtualPadStickPosition;
    /// <summary>
    /// True between a PlayerDeathWarningStart broadcast and its matching stop, so each event is
    /// sent once per change.
    /// </summary>
    bool mHealthWarning = false;
    // Bird Animation
    protected float mWingFold;
    /// <summary>
    /// Seconds left before the next blob of banked energy may be released to a tree.
    /// </summary>
    float mBankEnergyReleaseTimer = 0;
    Selection mSelection;
    public Pickup mPickup;
    public Pickup.PickupTypes mPickupType;
    /// <summary>
    /// Seconds left on the current pickup; mPickupTimer keeps its full duration for the bar
    /// overlay.
    /// </summary>
    public float mPickupTime;
    public float mPickupTimer;
    public float mPickupValue;
    public string mPickupOverlay;

    /// <summary>
    /// Counter, not a flag, so each AddBarOverlay needs one RemoveBarOverlay before the bar
    /// disappears.
    /// </summary>
    int mBarOverlayCount;
    public float mBarOverlayValue;
    public float mBarOverlayValueMax;
    SpriteDef mBarOverlaySpriteDef;
    SpriteInstance mBarOverlaySpriteInstance;

    public float WingFoldSpeedProportion { get; set; }
    public float WingFoldMax { get; set; }
    public bool TripleShot { get; set; }
    public bool RearShot { get; set; }
    public float EnergyAttractDistance { get; set; }
    public float EnergyDeadDropMax { get; set; }
    public bool AttackFilters { get; set; }

    /// <summary>
    /// Whether the last firing check under a SuperShot pickup hit something; it pairs
    /// SuperShotStart with exactly one SuperShotStop.
    /// </summary>
    bool mWasAttacking = false;
    public float SuperShotAttackTimer { get; set; }

    /// <summary>
    /// Nearest artifact tree, kept only while it is on the player's team and cleared otherwise.
    /// </summary>
    public Flora mNearestArtifactTree;
    #endregion

    #region Properties
    /// <summary>
    /// Invisibility and the artifact in slot 13 make the ship untargetable while it can still be
    /// damaged; EntityUpdate shows the same two states by dimming the ship.
    /// </summary>
    public override bool IsTargetable { get { return IsDamageable && mPickupType != Pickup.PickupTypes.Invisibility && !App.sArtifactManager.mArtifactList[13].mActivated; } }
    public override bool IsDamageable { get { return IsActive && IsAlive; } }
    public override bool IsPlayer { get { return true; } }

    /// <summary>
    /// Same 1.5 times mRadius that EntityUpdate passes to the selection.
    /// </summary>
    public float CollectRadius { get { return mRadius * 1.5f; } }

    bool BarOverlayEnabled { get { return mBarOverlayCount > 0; } }
    #endregion

    public PlayerShip()
    {
    }

    #region App Level methods
    /// <summary>
    /// Registers the "PA" script keyword, so it must run before any script uses that keyword.
    /// </summary>
    public static void InitialiseApp()
    {
        TTScript.AddKeywordDelegate("PA", PlayerAttributesCB);
    }
    #endregion

    #region Configuration Methods
    /// <summary>
    /// The cast requires mob to be a PlayerShip. Only the wing-fold, energy and super-shot settings
    /// are copied here; TripleShot, RearShot and AttackFilters come from InitialiseLevelUp instead.
    /// </summary>
    public override void CloneConfiguration(Mob mob)
    {
        base.CloneConfiguration(mob);
        PlayerShip playerShip = (PlayerShip)mob;

        playerShip.WingFoldSpeedProportion = WingFoldSpeedProportion;
        playerShip.WingFoldMax = WingFoldMax;

        playerShip.EnergyAttractDistance = EnergyAttractDistance;
        playerShip.EnergyDeadDropMax = EnergyDeadDropMax;

        playerShip.SuperShotAttackTimer = SuperShotAttackTimer;

    }
    #endregion
    #region Activate / Trash
    /// <summary>
    /// Stores the respawn point and then runs the base Activate on the Player team. It also resets
    /// every per-life flag, builds the selection and bar-overlay sprite that EntityUpdate and
    /// Render need, and registers the selection.
    /// </summary>
    public void Activate(Vector2 startPosition)
    {
        App.sPlayerState.RespawnPosition = startPosition;

        Activate(mAttributes, startPosition, 0, null, Team.GetTeam("Player"));

        ((AISteerPlayer)mBehaviour.Steering).mControlTargetEnabled = false;

        mSelection = new Selection();

        mSelection.Object = this;
        mSelection.Type = Selection.Types.Player;


        // Starts the attack countdown halfway through, so the first shot comes after half an
        // attack interval.
        mAttackTime = AttackTimer / 2;

        mBankEnergyReleaseTimer = 0;
        mWasAttacking = false;
        mPickup = null;
        mPickupType = Pickup.PickupTypes.Unknown;
        mPickupOverlay = null;

        mBarOverlayCount = 0;
        // The bar-overlay sprite is built again on each activation, tinted with the current
        // attributes and team colours.
        App.sSpriteManager.GetSpriteDef("BarOverlay", out mBarOverlaySpriteDef);
        mBarOverlaySpriteInstance = mBarOverlaySpriteDef.CreateSpriteInstance();
        mBarOverlaySpriteDef.ProcessSpriteInstance(mBarOverlaySpriteInstance, mAttributes, mTeamColours);

        mLastThrust = 0;

        App.sSelectionManager.Add(mSelection);
        App.sParticleManager.AddParticleBurstSmall(mPosition, Team, true);
    }

    /// <summary>
    /// Closes any open SuperShot or death-warning event and unregisters the selection before the
    /// base trash. Each step checks its flag or null first, so it does nothing if Die already did
    /// the same.
    /// </summary>
    protected override void OnTrash()
    {
        if(mWasAttacking)
        {
            mWasAttacking = false;
            TTEventManager.BroadcastEvent("SuperShotStop", this);
        }

        if(mHealthWarning)
        {
            mHealthWarning = false;
            TTEventManager.BroadcastEvent("PlayerDeathWarningStop", this);
        }

        if(mSelection != null)
        {
            App.sSelectionManager.Remove(mSelection);
            mSelection = null;
        }

        mNearestArtifactTree = null;

        base.OnTrash();
    }
    #endregion
    #region EntityUpdate
    /// <summary>
    /// Runs once per frame after the base update. The order matters: energy is banked and artifacts
    /// are moved before TryAttack, so an attack in the same frame sees the new values.
    /// </summary>
    public override void EntityUpdate(float time)
    {
        base.EntityUpdate(time);

        // Regenerate health
        if(HealthProportion < 1)
        {
            // Faster regeneration needs three things at once: health below the colony limit, the
            // player inside a colony, and that colony owned by the player. Otherwise the base rate
            // applies.
            if(HealthProportion < App.sPlayerState.ColonyHealthRegenLimit && Colony.sPlayerInColony != null && Colony.sPlayerInColony.IsPlayer)
            {
                // Visible colony regeneration aura
                if(App.sGame.mPulse500)
                {
                    // Rotates the ring of aura particles over time; the six particles in the loop
                    // are spread a sixth of a turn apart, starting from this offset.
                    float dista = App.sGame.mPulseTime / 4 * TTMathf.cPI;
                    for(int i = 0, particleCount = 6; i < particleCount; i++)
                    {
                        float dist = TTMathf.cTau / particleCount * i;
                        dist += dista;
                        const float halfLife = 8;
                        // Each particle moves outward along its angle at a speed of halfLife;
                        // angle 0 gives the direction (0, -8).
                        Vector2 velocity = new Vector2(TTMathf.Sin(dist), -TTMathf.Cos(dist)) * halfLife;
                        // Picks a random team particle colour index and looks it up in this ship's
                        // team colours.
                        int teamIndex = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
                        Color colour = this.mTeamColours[teamIndex];
                        App.sParticleManager.AddParticle(Particle.ParticleType.SpotSmall, mPosition, velocity, colour, colour, 1);
                    }
                }


                // the player regens more if they are in their own colony
                App.sStateManager.Set(StateManager.StateID.PlayerHealth, true);

                // Colony healing is the normal rate times the colony multiplier, scaled by the
                // frame time.
                HealthModify(time * mHealthRegenRate * Colony.PlayerHealthRegenRateMultiplier, false);
            }
            else
            {
                HealthModify(time * mHealthRegenRate, false);
            }
        }

        // Below 40% health the warning start is sent once, and a warning particle is spawned on
        // each 1000 pulse until health recovers.
        if(HealthProportion < 0.40f)
        {
            if(!mHealthWarning)
            {
                mHealthWarning = true;
                TTEventManager.BroadcastEvent("PlayerDeathWarningStart", this);
            }

            if(App.sGame.mPulse1000)
            {
                Color c = mSpriteDef.DamageColour.GetColour(mTeamColours);
                App.sParticleManager.AddParticle(Particle.ParticleType.Warning, mPosition, Vector2.zero, c, c, 1);
            }
        }
        else
        {
            if(mHealthWarning)
            {
                mHealthWarning = false;
                TTEventManager.BroadcastEvent("PlayerDeathWarningStop", this);
            }
        }

        // Keeps the selection centred on the ship with the same radius as CollectRadius.
        mSelection.Update(mPosition, mRadius * 1.5f);

        // Transfer banked energy to trees  
        if(App.sPlayerState.CollectedEnergy > 0)
        {
            // The timer counts down only while there is banked energy. When it runs out it is
            // reset even if no friendly tree is near, so release is tried once per
            // BankEnergyReleaseTime.
            if(mBankEnergyReleaseTimer > 0)
            {
                mBankEnergyReleaseTimer -= time;
            }

            if(mBankEnergyReleaseTimer <= 0)
            {
                mBankEnergyReleaseTimer = App.sPlayerState.LevelUpConfig.BankEnergyReleaseTime;
                Flora t = App.sFloraManager.GetNearbyTerraformTree(mPosition);
                if(t != null && t.Team == Team)
                {
                    // Never releases more than is banked: with a blob size of 5 and 3 banked, 3 is
                    // taken and sent to the tree.
                    float amount = TTMathf.Min(App.sPlayerState.LevelUpConfig.BankEnergyBlobAmount, App.sPlayerState.CollectedEnergy);
                    App.sPlayerState.GetEnergy(amount);
                    App.sEnergyManager.AddEnergy(mPosition, amount, t);
                }
            }
        }

        // Find nearby friendly artifact tree
        mNearestArtifactTree = App.sFloraManager.GetNearbyArtifactTree(mPosition);
        if(mNearestArtifactTree != null)
        {
            if(mNearestArtifactTree.Team == Team)
            {
                // move captured artifacts onto the artifact tree
                if(App.sPlayerState.mCapturedArtifactNames.Count > 0)
                {
                    
                    Artifact artifact;
                    // Loops over a copy of the captured names, so the loop does not rely on the
                    // list staying unchanged while SetArtifactTree runs.
                    string[] temp = App.sPlayerState.mCapturedArtifactNames.ToArray();
                    foreach (string artifactName in temp)
                    {
                        App.sArtifactManager.GetArtifact(artifactName, out artifact);
                        artifact.mMob.SetArtifactTree(mNearestArtifactTree);
                    }
                }

            }
            else
            {
                // An enemy artifact tree is treated as if none were near, so mNearestArtifactTree
                // only ever holds a friendly tree.
                mNearestArtifactTree = null;
            }
        }

        // attack after banking or spending energy, it will perform the attack using updated values in one frame
        TryAttack(time);

        // Wing fold is worked out each frame here and used by Render when it sets the wing angles.
        CalculateWingFold();

        // Only timed pickups count down. While time remains, it is copied to the pickup and to the
        // bar overlay; at zero or below the pickup is removed. A pickup with no timer stays until
        // it is replaced or the player dies.
        if(mPickup != null && mPickupTime > 0)
        {
            mPickupTime -= time;
            if(mPickupTime > 0)
            {
                mPickup.mTime = mPickupTime;
                mBarOverlayValue = mPickupTime;
                mBarOverlayValueMax = mPickupTimer;
            }
            else
            {
                RemoveCurrentPickup();
            }
        }

        // Dims the ship in the same two states in which IsTargetable reports it untargetable.
        if(mPickupType == Pickup.PickupTypes.Invisibility || App.sArtifactManager.mArtifactList[13].mActivated)
        {
            mAlpha = 0.35f;
        }
        else
        {
            mAlpha = 1;
        }

        // The player stats go to the stat overlay only when player debug rendering is on and
        // entity debug rendering is off.
        if(App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Player && !App.sDebugRenderOptions.Entities)
        {
            StatRecordLine("~Cg~Energy:~Cw~{0:F2} ~Cg~Strength:~Cw~{1:F2} ~Cg~Speed:~Cw~{2:F2}", mAttributes.energy, mAttributes.strength, mAttributes.speed);

            StatRecordLine("~Cg~Health:~Cw~{0,3:F0}~Cg~/~Cw~{1:F0} ~Cg~RegenRate:~Cw~{2:F2}", Health, mHealthMax, mHealthRegenRate);
            if(mPickupType != Pickup.PickupTypes.Unknown)
            {
				string pickupName = Enum.GetName(typeof(Pickup.PickupTypes), mPickupType);
				StatRecordLine("~Cg~Pickup:~Cw~{0} ~Cg~Time:~Cw~{1:F2}", pickupName, mPickupTime);
            }

            StatRecordLine("");
            StatRecordLine("~Cr~Rules~Cw~");
            StatRecordLine("~Cg~Health:~Cw~{0:F2} ~Cg~Range:~Cw~{1:F2} ~Cg~PowerRule:~Cw~{2:F2}", mHealthMax, HealthRange, HealthPowerRule);
            StatRecordLine("~Cg~SpeedMax:~Cw~{0:F2} ~Cg~Range:~Cw~{1:F2} ~Cg~PowerRule:~Cw~{2:F2}", mSpeedMax, SpeedRange, SpeedPowerRule);
            // Shows the attack damage after the player-state multiplier, which is the base damage
            // TryAttack uses when no SuperShot is active.
            StatRecordLine("~Cg~AttackDammage:~Cw~{0:F2} ~Cg~Range:~Cw~{1:F2} ~Cg~PowerRule:~Cw~{2:F2}", mAttackDamage * App.sPlayerState.AttackDamageMultiplier, AttackDamageRange, AttackDamagePowerRule);
            StatRecordLine("~Cg~TerraformEnergy:~Cw~{0:F2} ~Cg~Range:~Cw~{1:F2} ~Cg~PowerRule:~Cw~{2:F2}", mTerraformEnergy, TerraformEnergyRange, TerraformEnergyPowerRule);
        }
    }
    #endregion


    #region Update methods
    /// <summary>
    /// Picks an input handler by control system. Any other system leaves the steering target as it
    /// was.
    /// </summary>
    public void Update(float time)
    {
        switch(App.sPlayerState.ControlSystem)
        {
            case PlayerState.ControlSystems.Mouse:
                ProcessInputMouse();
                break;
            case PlayerState.ControlSystems.VirtualPad:
                ProcessInputVirtualPad();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// While thrust is held, the mouse's screen position is turned into world space through the
    /// camera and becomes the steering target. Releasing thrust turns steering toward the target
    /// off.
    /// </summary>
    public void ProcessInputMouse()
    {
        float thrust = App.sInputManager.GetActionValue(InputAction.ActionTypes.Thrust);
        if(thrust > 0)
        {
            float mouseScreenX = App.sInputManager.GetActionValue(InputAction.ActionTypes.ThrustTargetX);
            float mouseScreenY = App.sInputManager.GetActionValue(InputAction.ActionTypes.ThrustTargetY);

            Vector2 mouseWorld = App.sGame.mCamera.ScreenToWorld(new Vector2(mouseScreenX, mouseScreenY));

            ((AISteerPlayer)mBehaviour.Steering).mControlTarget = mouseWorld;
            ((AISteerPlayer)mBehaviour.Steering).mControlTargetEnabled = true;
        }
        else
        {
            ((AISteerPlayer)mBehaviour.Steering).mControlTargetEnabled = false;
        }
    }

    /// <summary>
    /// Works as a floating joystick. The pad is anchored where the press begins, and each frame the
    /// touch offset from that anchor, after dead zone and scaling, becomes a world target in front
    /// of the ship.
    /// </summary>
    public void ProcessInputVirtualPad()
    {
        float thrust = App.sInputManager.GetActionValue(InputAction.ActionTypes.Thrust);
        if(thrust > 0)
        {
            // On the first frame of a press the pad centre moves to the touch point, so that
            // frame's offset is zero.
            if(mLastThrust == 0)
            {
                mVirtualPadPosition.x = App.sInputManager.GetActionValue(InputAction.ActionTypes.ThrustTargetX);
                mVirtualPadPosition.y = App.sInputManager.GetActionValue(InputAction.ActionTypes.ThrustTargetY);
                mVirtualPadStickPosition = Vector2.zero;
            }

            Vector2 newControlTarget = new Vector2(App.sInputManager.GetActionValue(InputAction.ActionTypes.ThrustTargetX), App.sInputManager.GetActionValue(InputAction.ActionTypes.ThrustTargetY));
            newControlTarget -= mVirtualPadPosition;

            float aspectRatio = App.sDisplaySettings.AspectRatio();
            mVirtualPadStickPosition = newControlTarget;
            // The raw offset is stored for Render before y is divided by the aspect ratio, so the
            // stored stick keeps screen units.
            newControlTarget.y = newControlTarget.y / aspectRatio;

            // Dead zone radius in screen units. With a pad size of 0.1 and a dead-zone fraction of
            // 0.2 it is 0.02.
            float deadZone = App.sPlayerState.VirtualPadDeadZone * App.sPlayerState.VirtualPadSize;
            if(newControlTarget.x > 0 && newControlTarget.x < deadZone)
            {
                newControlTarget.x = 0;
            }
            else if(newControlTarget.x < 0 && newControlTarget.x > -deadZone)
            {
                newControlTarget.x = 0;
            }

            if(newControlTarget.y > 0 && newControlTarget.y < deadZone)
            {
                newControlTarget.y = 0;
            }
            else if(newControlTarget.y < 0 && newControlTarget.y > -deadZone)
            {
                newControlTarget.y = 0;
            }

            // Shifts each surviving axis toward zero by the dead zone, so output starts at 0 at
            // the dead-zone edge rather than jumping.
            if(newControlTarget.x > 0)
            {
                newControlTarget.x -= deadZone;
            }
            else if(newControlTarget.x < 0)
            {
                newControlTarget.x += deadZone;
            }

            if(newControlTarget.y > 0)
            {
                newControlTarget.y -= deadZone;
            }
            else if(newControlTarget.y < 0)
            {
                newControlTarget.y += deadZone;
            }

            // Scales so the pad edge maps to 1. Using the example numbers, an x offset of 0.05
            // becomes 0.03 after the shift, then 0.03 / 0.08 = 0.375.
            newControlTarget /= App.sPlayerState.VirtualPadSize - deadZone;

            // Limits diagonal input to unit length, so pushing into a corner is no stronger than
            // pushing straight along an axis.
            if(newControlTarget.sqrMagnitude > 1)
            {
                newControlTarget.Normalize();
            }

            newControlTarget.x = TTMathf.Clamp(newControlTarget.x, -1, 1);
            newControlTarget.y = TTMathf.Clamp(newControlTarget.y, -1, 1);
            // scale up to world control distance
            newControlTarget *= App.sPlayerState.VirtualPadThrustLookAheadLength;
            newControlTarget += mPosition;

            ((AISteerPlayer)mBehaviour.Steering).mControlTarget = newControlTarget;
            ((AISteerPlayer)mBehaviour.Steering).mControlTargetEnabled = true;
        }
        else
        {
            ((AISteerPlayer)mBehaviour.Steering).mControlTargetEnabled = false;
        }
        // Saved each call, including release frames, so the next press is seen as a new one.
        mLastThrust = thrust;
    }
    #endregion
    #region Render methods
    public override void Render()
    {
        // Sets wing angles only on the first Wings layer, and only when it animates with speed.
        // Each element angle is AngleRange.x plus AngleRange.y times mWingFold; a range of (0.1,
        // 0.5) with a fold of 0.4 gives 0.3.
        for(int i = 0; i < mSpriteDef.mLayers.Count; i++)
        {
            SpriteDef.Layer l = mSpriteDef.mLayers[i];
            if(l.Type == SpriteDef.ElementTypes.Wings)
            {
                if(l.Animation != SpriteDef.ElementAnimations.AngleWithSpeed)
                {
                    break;
                }

                SpriteInstance.RawLayer rl = mSpriteInstance.mRawLayers[i];
                for(int j = 0; j < rl.mActiveElementsCount; j++)
                {
                    Vector2 angleRange = ((SpriteDef.WingElement)l.mElements[j]).AngleRange;
                    rl.mRawElements[j].mAngle = angleRange.x + angleRange.y * mWingFold;
                }
                break;
            }
        }

        // Draws two layers above the ship. The bar radius grows from a floor of 0.2 to the
        // element's base width as value/max rises: a width of 1 at half value gives (0.2 + 0.8 *
        // 0.5) / 2 = 0.3.
        if(BarOverlayEnabled)
        {
            App.sDrawing.SetLayer(mRenderLayer + 2);
            SpriteInstance.RawElement re = mBarOverlaySpriteInstance.GetRawLayerElement("Bar", "Bar_1");
            float maxRadius = re.mElement.WidthBase;
            re.mRadius = (0.2f + (maxRadius - 0.2f) * (mBarOverlayValue / mBarOverlayValueMax)) / 2;
            mBarOverlaySpriteInstance.Render(mPosition, 1, 0, 1, 1);
        }

        // The on-screen pad appears only in virtual-pad mode while thrust is steering. Heights are
        // multiplied by the aspect ratio so the circles look round.
        if(App.sPlayerState.ControlSystem == PlayerState.ControlSystems.VirtualPad && ((AISteerPlayer)mBehaviour.Steering).mControlTargetEnabled)
        {
            App.sDrawing.SetLayer(Drawing.Layers.HudGameTransition);
            float aspectRatio = App.sDisplaySettings.AspectRatio();
            Vector2 middleOffset = new Vector2(0.5f, 0.5f);
            App.sDrawing.GuiImage((int)ResourceManager.Textures.UIHardCircle, mVirtualPadPosition + middleOffset, App.sPlayerState.VirtualPadSize * 2, App.sPlayerState.VirtualPadSize * aspectRatio * 2, new Color(0f, 0f, 0f, 0.5f));
            App.sDrawing.GuiImage(78, mVirtualPadPosition + middleOffset, App.sPlayerState.VirtualPadSize * 2, App.sPlayerState.VirtualPadSize * aspectRatio * 2, new Color(1f, 1f, 1f, 0.5f));
            // The stick knob stays inside the pad: its length is capped at VirtualPadSize, and the
            // stored offset is turned in place into a screen position for drawing.
            float padLength = mVirtualPadStickPosition.magnitude;
            padLength = TTMathf.Min(padLength, App.sPlayerState.VirtualPadSize);
            mVirtualPadStickPosition.Normalize();
            mVirtualPadStickPosition.x /= aspectRatio;
            mVirtualPadStickPosition *= padLength;
            mVirtualPadStickPosition += mVirtualPadPosition;
            App.sDrawing.GuiImage((int)ResourceManager.Textures.UISoftCircle, mVirtualPadStickPosition + middleOffset, App.sPlayerState.VirtualPadSize / 2 * 2, App.sPlayerState.VirtualPadSize / 2 * aspectRatio * 2, new Color(1f, 1f, 1f, 0.6f));
            App.sDrawing.GuiImage(79, mVirtualPadStickPosition + middleOffset, App.sPlayerState.VirtualPadSize / 2 * 1.5f, App.sPlayerState.VirtualPadSize / 2 * aspectRatio * 1.5f, new Color(1f, 1f, 1f, 0.4f));
        }

        base.Render();
    }

    /// <summary>
    /// In player debug mode with an active virtual pad, draws a faint outline of the pad and a red
    /// disc of the dead zone, sized by VirtualPadDeadZone.
    /// </summary>
    public override void RenderDebug()
    {
        base.RenderDebug();
        if(App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Player)
        {
            App.sDrawing.SetLayer(Drawing.Layers.Debug);
            float aspectRatio = App.sDisplaySettings.AspectRatio();
            Vector2 middleOffset = new Vector2(0.5f, 0.5f);

            switch(App.sPlayerState.ControlSystem)
            {
                case PlayerState.ControlSystems.VirtualPad:
                    {
                        if(((AISteerPlayer)mBehaviour.Steering).mControlTargetEnabled)
                        {
                            App.sDrawing.GuiImage((int)ResourceManager.Textures.UIHardCircle, mVirtualPadPosition + middleOffset, App.sPlayerState.VirtualPadSize * 2, App.sPlayerState.VirtualPadSize * aspectRatio * 2, new Color(1f, 1f, 1f, 0.1f));
                            App.sDrawing.GuiImage((int)ResourceManager.Textures.UIHardCircle, mVirtualPadPosition + middleOffset, App.sPlayerState.VirtualPadSize * 2 * App.sPlayerState.VirtualPadDeadZone, App.sPlayerState.VirtualPadSize * aspectRatio * 2 * App.sPlayerState.VirtualPadDeadZone, new Color(1f, 0f, 0f, 0.15f));
                        }
                        break;
                    }
                default: { break; }
            }
        }
    }
    #endregion


    #region Pickup methods
    /// <summary>
    /// Keeps at most one pickup by removing the current one first. The bar overlay is counted only
    /// for timed pickups, and a pickup overlay sprite, if given, replaces the ship's overlay.
    /// </summary>
    public void AddPickup(Pickup pickup)
    {
        RemoveCurrentPickup();
        mPickup = pickup;
        mPickupType = pickup.PickupType;
        mPickupTime = pickup.PickupTimer;
        mPickupTimer = pickup.PickupTimer;
        mPickupValue = pickup.PickupValue;

        // RemoveCurrentPickup checks the same mPickupTimer > 0 before decrementing, so the
        // bar-overlay counter stays balanced.
        if(mPickupTimer > 0)
        {
            AddBarOverlay();
        }

        if(pickup.PickupOverlay != null)
        {
            mPickupOverlay = pickup.PickupOverlay;
            SelectOverlay(true);
        }

        // The burst appears at the pickup's own position, using its team and whether it is on
        // screen.
        App.sParticleManager.AddParticleBurstSmall(pickup.mPosition, pickup.Team, pickup.IsOnScreen(false));
    }

    /// <summary>
    /// Does nothing without a pickup. Otherwise it closes an open SuperShot event, undoes the bar
    /// overlay and overlay sprite, and trashes the pickup.
    /// </summary>
    public void RemoveCurrentPickup()
    {
        if(mPickup != null)
        {
            if(mPickupType == Pickup.PickupTypes.SuperShot && mWasAttacking)
            {
                mWasAttacking = false;
                TTEventManager.BroadcastEvent("SuperShotStop", this);
            }

            if(mPickupTimer > 0)
            {
                RemoveBarOverlay();
            }

            if(mPickupOverlay != null)
            {
                mPickupOverlay = null;
                // The pickup type is still set at this call, but the overlay name has just been
                // cleared, so SelectOverlay goes back to the base overlay.
                SelectOverlay(true);
            }

            mPickup.Trash();
            mPickup = null;
            mPickupType = Pickup.PickupTypes.Unknown;
        }
    }
    #endregion
    #region Overlay methods
    /// <summary>
    /// A pickup overlay takes priority: it loads that sprite one layer below and forces reset to
    /// false before the base call.
    /// </summary>
    public override void SelectOverlay(bool reset = true)
    {
        if(mPickupType != Pickup.PickupTypes.Unknown && mPickupOverlay != null)
        {
            mOverlayLayerModifier = -1;
            App.sSpriteManager.GetSpriteDef(mPickupOverlay, out mOverlaySpriteDef);
            reset = false;
        }

        base.SelectOverlay(reset);
    }

    public void AddBarOverlay()
    {
        mBarOverlayCount++;
    }

    public void RemoveBarOverlay()
    {
        mBarOverlayCount--;
    }
    #endregion

    #region Animation methods
    /// <summary>
    /// Maps speed to wing fold from 0 to 1. With speed 6 of 10, a proportion of 0.5 and a max of 2:
    /// 0.6 becomes (0.6 - 0.5) / 0.5 = 0.2, then 0.4. Speeds below the proportion clamp to 0. The
    /// proportion must stay below 1, or the divisor is zero.
    /// </summary>
    public void CalculateWingFold()
    {
        mWingFold = mSpeed / mSpeedMaxTarget;
        mWingFold = (mWingFold - WingFoldSpeedProportion) / (1 - WingFoldSpeedProportion);
        mWingFold *= WingFoldMax;
        mWingFold = TTMathf.Clamp(mWingFold, 0, 1);
    }
    #endregion

    #region Attack Methods
    /// <summary>
    /// Fires only when the countdown drops below zero. Targets come from the player-control state
    /// flags, and the Peacetime debug option blocks all fire. The first target is found from the
    /// nose, then TripleShot adds up to two side shots and RearShot one backward shot.
    /// </summary>
    public override bool TryAttack(float time)
    {
        bool attacked = false;

        mAttackTime -= time;

        // After a shot the interval is added, so an overshoot carries over: -0.02 with a timer of
        // 0.5 gives 0.48. Without a shot, the next check waits ThinkTimer.
        if(mAttackTime < 0)
        {
            // get the target options
            Entity.TargetOptions options = Entity.TargetOptions.None;
            if(!App.sDebugGameOptions.Peacetime)
            {
                if((bool)App.sStateManager.Get(StateManager.StateID.PlayerFireControl))
                {
                    if((bool)App.sStateManager.Get(StateManager.StateID.PlayerTargetTrees))
                    {
                        options |= TargetOptions.Leaves;
                    }

                    if((bool)App.sStateManager.Get(StateManager.StateID.PlayerTargetEnemies))
                    {
                        options |= TargetOptions.AllBasicNonFlora;
                    }

                    if(options != Entity.TargetOptions.None)
                    {
                        // A SuperShot pickup replaces the base damage with its own value; both are
                        // then scaled by the player-state multiplier.
                        float attackDamageProcessed = (mPickupType == Pickup.PickupTypes.SuperShot ? mPickupValue : mAttackDamage) * App.sPlayerState.AttackDamageMultiplier;
                        // Range is squared here before FindAttackTarget gets it, so 3 is passed as
                        // 9.
                        float attackRange = mAttackRange * mAttackRange;
                        Vector2 localPosition = new Vector2(0.5f, 0.7f);
                        SpriteInstance.RawLayer noseInstance = mSpriteInstance.GetRawLayer("Nose");
                        // Shots come from a point on the first Nose element, or from the ship's
                        // centre if the sprite has no Nose layer.
                        Vector2 attackPosition = noseInstance != null ? mSpriteInstance.GetTransformedPoint(noseInstance.mRawElements[0], localPosition, mPosition, Scale, VisiblePitch) : mPosition;
                        Object attackTarget = FindAttackTarget(attackPosition, attackRange, options);
                        if(attackTarget != null)
                        {
                            attacked = true;

                            FloraLeaf floraLeaf = attackTarget as FloraLeaf;
                            if(floraLeaf != null)
                            {
                                // A leaf hit reaches both the leaf's parent, given the hit
                                // direction, and the flora it belongs to.
                                floraLeaf.mParent.HitBy(attackPosition - floraLeaf.GetTargettingPosition(), attackDamageProcessed);
                                floraLeaf.mFlora.AttackedBy(this, attackDamageProcessed);
                                if(noseInstance != null)
                                {
                                    App.sParticleManager.AddPulseLaser(this, noseInstance.mRawElements[0], localPosition, floraLeaf);
                                }
                                else
                                {
                                    App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, floraLeaf);
                                }
                            }
                            else
                            {
                                Entity attackedEntity = (Entity)attackTarget;
                                attackedEntity.AttackedBy(this, attackDamageProcessed);
                                if(noseInstance != null)
                                {
                                    App.sParticleManager.AddPulseLaser(this, noseInstance.mRawElements[0], localPosition, attackedEntity);
                                }
                                else
                                {
                                    App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, attackedEntity);
                                }
                            }

                            // Side shots need enemies as targets and a first target already hit.
                            // The left shot skips the first target, and the right shot is tried
                            // only if the left one hit something.
                            if(TripleShot && (options & Entity.TargetOptions.AllBasicNonFlora) == Entity.TargetOptions.AllBasicNonFlora)
                            {
                                Object attackTargetPrevious = attackTarget;
                                // left lazer
                                if(noseInstance != null && noseInstance.mRawElements.Length > 1)
                                {
                                    localPosition = new Vector2(0.85f, 0.3f);
                                    attackPosition = mSpriteInstance.GetTransformedPoint(noseInstance.mRawElements[1], localPosition, mPosition, Scale, VisiblePitch);
                                }
                                Entity sideTarget = (Entity)FindAttackTarget(attackPosition, attackRange, Entity.TargetOptions.AllBasicNonFlora, delegate (Object newTarget)
                                {
                                    return newTarget != attackTargetPrevious;
                                });

                                if(sideTarget != null)
                                {
                                    sideTarget.AttackedBy(this, attackDamageProcessed);
                                    if(noseInstance != null)
                                    {
                                        App.sParticleManager.AddPulseLaser(this, noseInstance.mRawElements[0], localPosition, sideTarget);
                                    }
                                    else
                                    {
                                        App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, sideTarget);
                                    }

                                    // right lazer
                                    if(noseInstance != null && noseInstance.mRawElements.Length > 1)
                                    {
                                        localPosition = new Vector2(0.15f, 0.3f);
                                        attackPosition = mSpriteInstance.GetTransformedPoint(noseInstance.mRawElements[1], localPosition, mPosition, Scale, VisiblePitch);
                                    }

                                    Object attackTargetPreviousI = attackTarget;
                                    Object attackTargetPreviousII = sideTarget;
                                    sideTarget = (Entity)FindAttackTarget(attackPosition, attackRange, Entity.TargetOptions.AllBasicNonFlora, delegate (Object newTarget)
                                    {
                                        return !(Object.ReferenceEquals(newTarget, attackTargetPreviousI) || Object.ReferenceEquals(newTarget, attackTargetPreviousII));
                                    });

                                    if(sideTarget != null)
                                    {
                                        sideTarget.AttackedBy(this, attackDamageProcessed);
                                        if(noseInstance != null)
                                        {
                                            App.sParticleManager.AddPulseLaser(this, noseInstance.mRawElements[0], localPosition, sideTarget);
                                        }
                                        else
                                        {
                                            App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, sideTarget);
                                        }
                                    }
                                }
                            }
                        }


                        // Tested apart from the front shot, so a rear shot can hit when nothing
                        // was in front. The field-of-view cosine is set to the leftover arc and
                        // the pitch turned by half a turn, so FindAttackTarget searches behind the
                        // ship; both are restored afterwards.
                        if(RearShot && (options & Entity.TargetOptions.AllBasicNonFlora) == Entity.TargetOptions.AllBasicNonFlora)
                        {
                            mCosHalfFieldOfView = TTMathf.Cos((TTMathf.cTau - mFieldOfView) / 2);
                            VisiblePitch += TTMathf.cPI;

                            Object attackTargetPrevious = attackTarget;
                            Entity rearTarget = (Entity)FindAttackTarget(attackPosition, attackRange, Entity.TargetOptions.AllBasicNonFlora, delegate (Object newTarget)
                            {
                                return !Object.ReferenceEquals(newTarget, attackTargetPrevious);
                            });

                            if(rearTarget != null)
                            {
                                rearTarget.AttackedBy(this, attackDamageProcessed);
                                if(noseInstance != null)
                                {
                                    App.sParticleManager.AddPulseLaser(this, noseInstance.mRawElements[0], localPosition, rearTarget);
                                }
                                else
                                {
                                    App.sParticleManager.AddPulseLaser(this, null, Vector2.zero, rearTarget);
                                }
                                attacked = true;
                            }

                            mCosHalfFieldOfView = TTMathf.Cos(mFieldOfView / 2);
                            VisiblePitch -= TTMathf.cPI;
                        }

                        // The attack sound plays only for normal shots; SuperShot sound follows
                        // the start and stop events below.
                        if(attacked && mPickupType != Pickup.PickupTypes.SuperShot)
                        {
                            App.sSoundManager.Play("PlayerAttack", 1.0f, 0f, false);
                        }
                    }
                }
            }

            // SuperShot events fire only when the state changes, so a run of hits sends one start
            // and the first miss sends one stop.
            if(mPickupType == Pickup.PickupTypes.SuperShot)
            {
                if(attacked && !mWasAttacking)
                {
                    mWasAttacking = true;
                    TTEventManager.BroadcastEvent("SuperShotStart", this);
                }
                else if(!attacked && mWasAttacking)
                {
                    mWasAttacking = false;
                    TTEventManager.BroadcastEvent("SuperShotStop", this);
                }
            }

            if(attacked)
            {
                mAttackTime += mPickupType == Pickup.PickupTypes.SuperShot ? SuperShotAttackTimer : AttackTimer;
            }
            else
            {
                mAttackTime = ThinkTimer;
            }
        }

        return attacked;
    }
    #endregion
    #region Entity overrides

    /// <summary>
    /// Invulnerability from the debug option or a pickup blocks damage completely. Otherwise the
    /// damage is scaled by the player multiplier and first offered to the active shield artifact.
    /// </summary>
    public override bool AttackedBy(Entity other, float damage)
    {
        if(App.sDebugGameOptions.PlayerInvulnerable || mPickupType == Pickup.PickupTypes.Invulnerability)
        {
            return false;
        }
        damage *= App.sPlayerState.ReceiveDamageMultiplier;

        Artifact shield = App.sArtifactManager.mArtifactList[5];
        if(shield.mActivated)
        {
            float healthBefore = shield.mMob.Health;
            // If the shield's HealthModify returns false, the hit ends there and the hull is not
            // touched.
            if(!shield.mMob.HealthModify(-damage, false))
            {
                return false;
            }
            // The shield absorbs up to its health before the hit, so the hull takes only the
            // overflow.
            damage -= healthBefore;
        }

        // The PlayerHealth state flag is set before the base AttackedBy handles the damage.
        App.sStateManager.Set(StateManager.StateID.PlayerHealth, true);

        return base.AttackedBy(other, damage);
    }
    #endregion
    #region LevelUp methods
    /// <summary>
    /// Applies a level's settings. The specialised attribute gets the primary value and the other
    /// two the secondary value; an unknown specialisation gives all three the primary value.
    /// Derived stats are then rebuilt and health is refilled.
    /// </summary>
    public void InitialiseLevelUp(LevelUpConfig levelUpConfig)
    {
        switch(levelUpConfig.m_Specialisation)
        {
            case Attributes.Types.Energy:
                mAttributes.energy = levelUpConfig.PrimaryAttribute;
                mAttributes.strength = levelUpConfig.SecondaryAttribute;
                mAttributes.speed = levelUpConfig.SecondaryAttribute;
                break;
            case Attributes.Types.Strength:
                mAttributes.strength = levelUpConfig.PrimaryAttribute;
                mAttributes.energy = levelUpConfig.SecondaryAttribute;
                mAttributes.speed = levelUpConfig.SecondaryAttribute;
                break;
            case Attributes.Types.Speed:
                mAttributes.speed = levelUpConfig.PrimaryAttribute;
                mAttributes.energy = levelUpConfig.SecondaryAttribute;
                mAttributes.strength = levelUpConfig.SecondaryAttribute;
                break;
            default:
                mAttributes.speed = levelUpConfig.PrimaryAttribute;
                mAttributes.energy = levelUpConfig.PrimaryAttribute;
                mAttributes.strength = levelUpConfig.PrimaryAttribute;
                break;
        }

        Sprite = levelUpConfig.Sprite;

        HealthRegenRate = levelUpConfig.HealthRegenRate;

        HealthRange = levelUpConfig.HealthRange;
        HealthPowerRule = levelUpConfig.HealthPowerRule;

        SpeedRange = levelUpConfig.SpeedRange;
        SpeedPowerRule = levelUpConfig.SpeedPowerRule;

        AttackDamageRange = levelUpConfig.AttackDamageRange;
        AttackDamagePowerRule = levelUpConfig.AttackDamagePowerRule;

        ThinkTimer = levelUpConfig.ThinkTimer;
        AttackTimer = levelUpConfig.AttackTimer;

        mAttackRange = levelUpConfig.AttackRange;

        AccelerationMaxBaseline = levelUpConfig.AccelerationMaxBaseline;
        DragBaseline = levelUpConfig.DragBaseline;

        SpeedVariationMulti = SpeedVariationMulti;
        AccelerationVariationMulti = AccelerationVariationMulti;

        PitchSpeed = levelUpConfig.PitchSpeed;

        FieldOfView = levelUpConfig.FieldOfView;

        WingFoldSpeedProportion = levelUpConfig.WingFoldSpeedProportion;
        WingFoldMax = levelUpConfig.WingFoldMax;

        TripleShot = levelUpConfig.TripleShot;
        RearShot = levelUpConfig.RearShot;
        EnergyAttractDistance = levelUpConfig.EnergyAttractDistance;
        EnergyDeadDropMax = levelUpConfig.EnergyDeadDropMax;

        AttackFilters = levelUpConfig.AttackFilters;

        // initialise derived values
        mHealthMax = Entity.PowerRule(mAttributes.energy, HealthRange, HealthPowerRule);
        // Each derived stat comes from its attribute through PowerRule with the level's range and
        // power rule. Terraform energy uses the mean of all three attributes.
        mSpeedMax = Entity.PowerRule(mAttributes.speed, SpeedRange, SpeedPowerRule);

        mAttackDamage = Entity.PowerRule(mAttributes.strength, AttackDamageRange, AttackDamagePowerRule);
        mTerraformEnergy = Entity.PowerRule((mAttributes.energy + mAttributes.strength + mAttributes.speed) / 3, TerraformEnergyRange, TerraformEnergyPowerRule);

        // Levelling up restores full health at the new maximum.
        mHealth = mHealthMax;
        mHealthRegenRate = HealthRegenRate;

        mSpeedMaxBaseline = mSpeedMax;
        mSpeedMaxTarget = mSpeedMaxBaseline;

        mAccelerationMaxCurrent = AccelerationMaxBaseline;

        mDrag = DragBaseline;

        mSpeedMax = mSpeedMaxTarget;


        // Caps the running countdown at the new AttackTimer, so a shorter timer takes effect at
        // once instead of waiting out the old one.
        mAttackTime = TTMathf.Min(mAttackTime, AttackTimer);

        // The filters tutorial and message appear only when filters turn on while the script flag
        // is still off; storing the flag afterwards stops them repeating.
        if(AttackFilters && !TTScript.Get("Global.Player.ShowHudFilters").Boolean)
        {
            HudManager.AddTutorial("TEXT_TUTORIAL_FILTERS_FORMAT");
            HudManager.AddMessage("TEXT_MESSAGE_FILTERS_AVAILABLE");
        }

        TTScript.Set("Global.Player.ShowHudFilters", AttackFilters);

        // The sprite is set last, after all stats are in place.
        SetSpriteDef(Sprite, true);
    }
    #endregion
    #region Energy methods
    /// <summary>
    /// Passes straight to the player state; the ship holds no energy of its own.
    /// </summary>
    public void CollectEnergy(float value)
    {
        App.sPlayerState.CollectEnergy(value);
    }
    #endregion
    #region Die methods
    /// <summary>
    /// Unless the death is quiet, part of the banked energy is dropped at the ship. The artifacts
    /// are then deactivated and released, the pickup and events are cleared, and the base Die runs
    /// with trash always false.
    /// </summary>
    public override void Die(bool exploded = false, bool trash = true, bool quietly = false)
    {
        if(!quietly)
        {
            // The share removed is banked energy times DeadEnergyDropMultiplier. The drop size is
            // the smaller of CollectedEnergy, read again after SetEnergy, and EnergyDeadDropMax:
            // if it then reads 75 and the cap is 20, the drop is 20.
            mTerraformEnergy = App.sPlayerState.CollectedEnergy * App.sPlayerState.DeadEnergyDropMultiplier;
            App.sPlayerState.SetEnergy(App.sPlayerState.CollectedEnergy - mTerraformEnergy, true);
            mTerraformEnergy = TTMathf.Min(App.sPlayerState.CollectedEnergy, EnergyDeadDropMax);
            DropEnergy();
        }

        // deactivate all active artifacts
        foreach(Artifact f in App.sArtifactManager.mActiveArtifacts.ToArray())
        {
            f.Deactivate();
        }

        // release all captured artifacts
        {
            // Releases each captured artifact through the player state, working from a copy of the
            // names.
            string[] temp = App.sPlayerState.mCapturedArtifactNames.ToArray();
            for(int i = 0; i < temp.Length; i++)
            {
                Artifact artifact;
                App.sArtifactManager.GetArtifact(temp[i], out artifact);
                App.sPlayerState.ReleaseArtifact(artifact);
            }
        }

        RemoveCurrentPickup();

        // The ship is marked inactive before the event flags are cleared, so IsDamageable and
        // IsTargetable already return false.
        IsActive = false;

        if(mWasAttacking)
        {
            mWasAttacking = false;
            TTEventManager.BroadcastEvent("SuperShotStop", this);
        }

        if(mHealthWarning)
        {
            mHealthWarning = false;
            TTEventManager.BroadcastEvent("PlayerDeathWarningStop", this);
        }

        if(mSelection != null)
        {
            App.sSelectionManager.Remove(mSelection);
            mSelection = null;
        }

        mNearestArtifactTree = null;

        base.Die(exploded, false, quietly);
    }
    #endregion

    #region Script way to set player attributes
    /// <summary>
    /// Script callback that sets energy, strength and speed from the first three parameters.
    /// Single.TryParse writes 0 for text it cannot parse. Fewer than three parameters throws
    /// partway through, keeping the earlier values, and the empty catch swallows that and any other
    /// exception.
    /// </summary>
    private static void PlayerAttributesCB(string[] parameters)
    {
        try
        {
            Single.TryParse(parameters[0], out App.sGame.mPlayerShip.mAttributes.energy);
            Single.TryParse(parameters[1], out App.sGame.mPlayerShip.mAttributes.strength);
            Single.TryParse(parameters[2], out App.sGame.mPlayerShip.mAttributes.speed);
        }
        catch(Exception)
        {
        }
    }
    #endregion
}
