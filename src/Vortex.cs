/*
 * Vortex entities that spin, colour-cycle and act as level exits. The entity activates when the
 * unlocked player ship comes within range, and lock state is saved per level under the key
 * "<name>.Locked". InitialiseApp registers the SpawnVortex script keyword. InitialiseLevel loads
 * the shared tuning, and it must run before any Activate, because Activate sizes the per-layer
 * angle array from SpinLayers. Level scripts then create or reconfigure vortices through
 * SpawnVortexCB, which decides lock state and message from the script arguments, saved state and
 * the player's attribute path. After the level is populated, InitialisePostPopulate picks the
 * vortex the ship arrives at. EntityUpdate then handles proximity, spin and colour every frame.
 */
using System;

using Tuna;

public class Vortex : Entity
{
    /// <summary>
    /// Set true only by InitialisePostPopulate, when the arrival vortex was locked and had to be
    /// unlocked so the player is not placed on a locked exit. It is reset to false at the start of
    /// each post-populate pass.
    /// </summary>
    public static bool sVortexEntryUnlocked;

    /// <summary>
    /// The vortex the player is currently in range of and has activated, or null. It is cleared per
    /// level and when that vortex deactivates.
    /// </summary>
    public static Vortex sActiveVortex;

    public string SpriteLocked { get; set; }
    public Attributes.Types PathChange { get; set; }
    public static float ActivationDistance { get; set; }
    public static float SpinSpeedActive { get; set; } // radians/second
    public static float SpinSpeedInactive { get; set; } // radians/second
    public static float SpinAccelerationMultiplier { get; set; } // per second
    public static float SpinDecelerationMultiplier { get; set; } // per second
    public static int SpinLayers { get; set; }
    public static float SpinLayerMultiplier { get; set; } // per layer
    public static float ColourCycleTimer { get; set; } // seconds
    public bool SpinClockwise { get; set; } // direction
    public bool ColourCycling { get; set; }

    public override bool IsTargetable { get { return false; } }

    public bool IsActivated { get { return mActivated; } }
    public bool IsLocked { get { return mLocked; } }

    public Vortex.PathDirections PathDirection { get; set; }
    public Attributes.Types PathStart { get; set; }

    /// <summary>
    /// Proximity result from the previous frame. EntityUpdate compares it with the current result
    /// to detect entering and leaving the activation radius.
    /// </summary>
    public bool mNearby;

    private bool mActivated;
    private bool mLocked;
    /// <summary>
    /// Locale key or caller-supplied string shown on approach. Null means no message.
    /// </summary>
    private string mMessage;
    /// <summary>
    /// One accumulated rotation per spin layer, in radians. Index SpinLayers-1 turns at the full
    /// speed.
    /// </summary>
    private float[] mSpinAngles;
    private float mSpinSpeed;
    private float mColourCycleTime;

    public static void InitialiseApp()
    {
        TTScript.AddKeywordDelegate("SpawnVortex", SpawnVortexCB);
    }

    /// <summary>
    /// Reads the shared static tuning from the script's "Vortex" setting and clears the active
    /// vortex for the new level.
    /// </summary>
    public static void InitialiseLevel()
    {
        sActiveVortex = null;

        TTSetting vortex = TTScript.Get("Vortex");

        ActivationDistance = vortex.Get("ActivationDistance").Real;
        SpinSpeedActive = vortex.Get("SpinSpeedActive").Real;
        SpinSpeedInactive = vortex.Get("SpinSpeedInactive").Real;
        SpinAccelerationMultiplier = vortex.Get("SpinAccelerationMultiplier").Real;
        SpinDecelerationMultiplier = vortex.Get("SpinDecelerationMultiplier").Real;
        SpinLayers = vortex.Get("SpinLayers").Integer;
        SpinLayerMultiplier = vortex.Get("SpinLayerMultiplier").Real;
        ColourCycleTimer = vortex.Get("ColourCycleTimer").Real;
    }

    /// <summary>
    /// Chooses where the ship enters the level. The target vortex from the level map wins. If there
    /// is none and the level does not force a fixed start, the vortex last used in this level is
    /// tried, then the first vortex found. If no vortex is chosen, the script's StartPosition is
    /// used.
    /// </summary>
    public static void InitialisePostPopulate()
    {
        sVortexEntryUnlocked = false;

        Vortex start = null;
        Vortex end = null;

        // The scan stops at the named target, so start is the first vortex seen, and end is the
        // target only if one matches.
        foreach(Mob mob in App.sMobManager.AddMobs) {
            if(mob is Vortex) {
                Vortex vortex = (Vortex)mob;
                if(start == null) {
                    start = vortex;
                }
                if(vortex.RawName == App.sGame.mLevelMapPanel.TargetLevelVortexName) {
                    end = vortex;
                    break;
                }
            }
        }

        if(end == null) {
            // When FixedStartPosition is true, end stays null and the ship uses the script's
            // StartPosition, even if vortices exist.
            bool fixedStart = (TTScript.Exists("Level.Player.FixedStartPosition") ? TTScript.Get("Level.Player.FixedStartPosition").Boolean : false);
            if(!fixedStart && start != null) {
                string name = App.sPlayerState.GetLevelLastVortex(Level.sFilename);
                if(name != null) {
                    end = App.sMobManager.FindMob(name) as Vortex;
                }
                if(end == null) {
                    end = start;
                }
            }
        }

        if(end != null) {
            App.sGame.mPlayerShip.Activate(end.mPosition);
            App.sPlayerState.SetLevelLastVortex(Level.sFilename, end.RawName);
            // The ship spawns on this vortex, so marking it as already nearby stops EntityUpdate
            // from seeing an entering edge. The vortex does not activate until the player leaves
            // and comes back.
            end.mNearby = true;
            App.sPlayerState.SetContinue(Level.sFilename, end.RawName);
            // Only plain vortices with no path start or path change are forced open. Their unlock
            // is saved, so the player can always go back the way they came.
            if(end.PathStart == Attributes.Types.None && end.PathChange == Attributes.Types.None) {
                UnlockAlways(Level.sFilename, end.RawName);
                if(end.mLocked) {
                    sVortexEntryUnlocked = true;
                    end.Unlock();
                }
            }
        }
        else {
            App.sGame.mPlayerShip.Activate(TTScript.Get("Level.Player.StartPosition").Vector2);
            App.sPlayerState.SetContinue(Level.sFilename, "");
        }
    }

    public static void CleanUpLevel()
    {
        sActiveVortex = null;
    }

    /// <summary>
    /// The cast throws InvalidCastException if mob is not a Vortex. Only the per-instance settings
    /// are copied. The static tuning is shared by all vortices.
    /// </summary>
    public override void CloneConfiguration(Mob mob)
    {
        base.CloneConfiguration(mob);
        Vortex vortex = (Vortex)mob;
        vortex.SpriteLocked = this.SpriteLocked;
        vortex.SpinClockwise = this.SpinClockwise;
        vortex.ColourCycling = this.ColourCycling;
        vortex.PathChange = this.PathChange;
        vortex.PathStart = this.PathStart;
        vortex.PathDirection = this.PathDirection;
    }

    public void Activate(ZalsaLix.Vector2 atPosition, Colony colony)
    {
        // Convenience overload that uses unit attributes and the grey team.
        Activate(new Attributes(1, 1, 1), atPosition, colony, Team.Grey);
    }

    /// <summary>
    /// Resets every vortex to unlocked, inactive and silent. Callers such as SpawnVortexCB then
    /// apply the lock state. The spin starts at the inactive speed.
    /// </summary>
    public override void Activate(Attributes attributes, ZalsaLix.Vector2 atPosition, Colony colony, Team team)
    {
        base.Activate(attributes, atPosition, colony, team);
        mNearby = false;
        mActivated = false;
        mLocked = false;
        mMessage = null;

        mSpinAngles = new float[SpinLayers];
        for(int i = 0; i < SpinLayers; ++i) {
            mSpinAngles[i] = 0.0f;
        }
        mSpinSpeed = SpinSpeedInactive;
        mColourCycleTime = 0.0f;

        mSpriteInstance.mDynamic = true;
    }

    public override void EntityUpdate(float time)
    {
        // Compares squared distance with the squared radius, so no square root is needed. A dead
        // ship never counts as near.
        ZalsaLix.Vector2 diff = App.sGame.mPlayerShip.mPosition - mPosition;
        bool startNear = diff.sqrMagnitude < ActivationDistance * ActivationDistance && App.sGame.mPlayerShip.IsAlive;

        if(!mLocked) {
            // Only edges matter: activation fires once on entering the radius and deactivation
            // fires once on leaving. Being in range on consecutive frames does nothing.
            if(startNear != mNearby) {
                if(startNear && !mNearby) {
                    if(!mActivated) {
                        mActivated = true;
                        sActiveVortex = this;
                        string label = "Unknown";
                        LevelNodeConfig parentLevelNode = App.sGame.mLevelMapPanel.FindLevelNode(App.sGame.mLevelMapPanel.LevelName);
                        if(parentLevelNode != null) {
                            LevelPortalConfig parentPortalNode = App.sGame.mLevelMapPanel.FindPortalNode(parentLevelNode, Name);
                            if(parentPortalNode != null) {
                                // The label text key is built from the portal's target level name,
                                // upper-cased. For example, target "forest" gives
                                // "TEXT_FOREST_LABEL". The label is "Unknown" when no level or
                                // portal node is found.
                                string textKey = "TEXT_" + parentPortalNode.m_TargetLevelName.ToUpper() + "_LABEL";
                                label = App.sLocale.GetText(textKey);
                            }
                        }

                        if(mMessage == null) {
                            mMessage = GetDefaultMessageUnlocked();
                        }
                        // The message is treated as a locale key whose text has a {0} slot, and
                        // the destination label fills that slot.
                        string message = String.Format(App.sLocale.GetText(mMessage), label);
                        HudManager.AddMessage(message);
                        TTEventManager.BroadcastEvent("VortexActiveStart", this, null);
                    }
                }
                else if(!startNear && mNearby) {
                    if(mActivated) {
                        mActivated = false;
                        // Clears the shared pointer only if it still refers to this vortex, so
                        // another vortex that activated later is not cleared by mistake.
                        if(sActiveVortex == this) {
                            sActiveVortex = null;
                        }
                        TTEventManager.BroadcastEvent("VortexActiveStop", this, null);
                    }
                }
            }
        }
        else {
            // A locked vortex never activates. It only shows its message once each time the player
            // enters range.
            if(startNear && !mNearby && mMessage != null) {
                HudManager.AddMessage(mMessage);
            }
        }

        // Updated after the edge checks so that the next frame compares against this frame's
        // result.
        mNearby = startNear;

        if(mActivated) {
            // The speed ramps up multiplicatively each frame and is clamped to the target. For
            // example, inactive 1, active 4 and multiplier 1.5 give 1, 1.5, 2.25, 3.375, then 4.
            // Deceleration mirrors this toward the inactive speed.
            if(mSpinSpeed < SpinSpeedActive) {
                mSpinSpeed = TTMathf.Min(SpinSpeedActive, mSpinSpeed * SpinAccelerationMultiplier);
            }
        }
        else {
            if(mSpinSpeed > SpinSpeedInactive) {
                mSpinSpeed = TTMathf.Max(SpinSpeedInactive, mSpinSpeed * SpinDecelerationMultiplier);
            }
        }

        // Spin and colour are only advanced while on screen, so off-screen vortices keep their
        // angles frozen.
        if(IsOnScreen(false)) {
            float spinSpeed = (SpinClockwise ? mSpinSpeed : -mSpinSpeed);
            // The outermost layer gets the base speed, and each inner layer is scaled by
            // SpinLayerMultiplier. For example, with speed 2, multiplier 0.5 and 3 layers, the
            // speeds are 2, 1 and 0.5 rad/s for layers 2, 1 and 0. Negative speed turns the other
            // way.
            for(int layer = SpinLayers - 1; layer >= 0; --layer) {
                mSpinAngles[layer] += spinSpeed * time;
                // Subtracting one full turn (2π) keeps each accumulated angle between -2π and 2π,
                // so the float does not grow without bound.
                if(mSpinAngles[layer] >= 6.2831855f) {
                    mSpinAngles[layer] -= 6.2831855f;
                }
                else if(mSpinAngles[layer] <= -6.2831855f) {
                    mSpinAngles[layer] += 6.2831855f;
                }

                spinSpeed *= SpinLayerMultiplier;
            }

            int i = 0;
            SpriteInstance.RawLayer layerSwirl = mSpriteInstance.GetRawLayer("Swirl");
            for(int r = 0; r < layerSwirl.mRawElements.Length; r++) {
                SpriteInstance.RawElement element = layerSwirl.mRawElements[r];
                // Each swirl element's angle is its authored angle plus the spin of the matching
                // layer, recomputed from the authored value every frame rather than accumulated on
                // the element.
                element.mAngle = ((SpriteDef.TextureElement)element.mElement).Angle + mSpinAngles[i++];
            }

            if(ColourCycling) {
                mColourCycleTime += time;
                if(mColourCycleTime >= ColourCycleTimer) {
                    mColourCycleTime -= ColourCycleTimer;
                }
                // hueOffset is the fraction of the cycle elapsed, from 0 up to but not including
                // 1.
                float hueOffset = mColourCycleTime / ColourCycleTimer;

                // The loop runs to SpinLayers inclusive. The extra final pass recolours the
                // "Centre_1" element of the "Centre" layer along with the swirl elements.
                for(int layer = 0; layer <= SpinLayers; layer++) {
                    SpriteInstance.RawElement element;
                    if(layer < SpinLayers) {
                        element = layerSwirl.mRawElements[layer];
                    }
                    else {
                        element = mSpriteInstance.GetRawLayerElement("Centre", "Centre_1");
                    }
                    float a, h, s, l;
                    // Colours are derived from the authored Colour1 each frame, so the hue shift
                    // never accumulates. Hue is shifted back by the offset and wrapped: h 0.2 with
                    // offset 0.5 gives -0.3, which wraps to 0.7. Alpha is saved and restored
                    // around the HSL round trip.
                    ZalsaLix.Color colour = element.mElement.Colour1.GetColour(mTeamColours);
                    a = colour.a;
                    TTUtils.RGB2HSL(colour, out h, out s, out l);
                    h = h - hueOffset;
                    if(h < 0) {
                        h++;
                    }
                    colour = TTUtils.HSL2RGB(h, s, l);
                    colour.a = a;
                    element.mColour1 = colour;

                    colour = element.mElement.Colour2.GetColour(mTeamColours);
                    a = colour.a;
                    TTUtils.RGB2HSL(colour, out h, out s, out l);
                    h = h - hueOffset;
                    if(h < 0) {
                        h++;
                    }
                    colour = TTUtils.HSL2RGB(h, s, l);
                    colour.a = a;
                    element.mColour2 = colour;
                }
            }
        }

        // Debug overlay that lists the name, the target level and the target level's return
        // portal. It stops at the first lookup that fails.
        if(App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Vortices) {
            StatRecordLine("~Cg~Name:~Cw~{0}", Name);

            LevelNodeConfig parentLevelNode = App.sGame.mLevelMapPanel.FindLevelNode(App.sGame.mLevelMapPanel.LevelName);
            if(parentLevelNode == null) {
                return;
            }
            LevelPortalConfig parentPortalNode = App.sGame.mLevelMapPanel.FindPortalNode(parentLevelNode, Name);
            if(parentPortalNode == null) {
                return;
            }
            StatRecordLine("~Cg~Target Level:~Cw~{0}", parentPortalNode.m_TargetLevelName);

            LevelNodeConfig targetLevelNode = App.sGame.mLevelMapPanel.FindLevelNode(parentPortalNode.m_TargetLevelName);
            if(targetLevelNode == null) {
                return;
            }
            LevelPortalConfig targetPortalNode = App.sGame.mLevelMapPanel.FindPortalNodeForLevel(targetLevelNode, App.sGame.mLevelMapPanel.LevelName);
            if(targetPortalNode == null) {
                // No portal in the target level leads back here, so the overlay notes that arrival
                // falls back to the first portal.
                StatRecordLine("~Cr~Using first portal in target level");
                return;
            }
            StatRecordLine("~Cg~Target Portal:~Cw~{0}", targetPortalNode.m_PortalName);
        }
    }

    public override void OnColonised()
    {
    }

    /// <summary>
    /// Does nothing if the save already records this vortex as unlocked. Otherwise it locks the
    /// vortex and picks a locked message from the path and direction, unless one is given. The save
    /// records it as locked.
    /// </summary>
    public void LockUnlessUnlocked(string message = null)
    {
        TTSetting lockedSetting;
        TTSetting setting = App.sGame.mLevelManager.GetSaveRoot(false);
        if(setting.GetIfExists(Name + ".Locked", out lockedSetting)) {
            if(lockedSetting.Boolean == false) {
                return;
            }
        }

        SilentLock();
        if(message == null) {
            if(PathChange == Attributes.Types.None) {
                mMessage = PathDirection == Vortex.PathDirections.Down?"TEXT_VORTEX_LOCKED_DEEPER":"TEXT_VORTEX_LOCKED";
            }
            else {
                mMessage = "TEXT_VORTEX_LOCKED_PATH";
            }
        }
        else {
            mMessage = message;
        }
        setting.Set(Name + ".Locked", "True");
    }

    /// <summary>
    /// Changes only the runtime state and the sprite. Nothing is written to the save, and the
    /// message is left unchanged.
    /// </summary>
    private void SilentLock()
    {
        mLocked = true;
        mActivated = false;
        SetSpriteDef(SpriteLocked, true);
    }

    /// <summary>
    /// Unlocks the vortex, sets the message (the default unlocked text if none is given) and saves
    /// the unlocked state. It does not change mActivated, so activation still waits for the next
    /// entering edge.
    /// </summary>
    public void Unlock(string message = null)
    {
        SilentUnlock();
        mMessage = (message == null ? GetDefaultMessageUnlocked() : message);
        TTSetting setting = App.sGame.mLevelManager.GetSaveRoot(false);
        setting.Set(Name + ".Locked", "False");
    }

    private void SilentUnlock()
    {
        mLocked = false;
        SetSpriteDef(Sprite, true);
    }

    /// <summary>
    /// Works by level and vortex name on that level's save root, so it can mark a vortex in any
    /// level as unlocked. A missing key or a True value becomes "False". An existing False value is
    /// left alone.
    /// </summary>
    public static void UnlockAlways(string levelName, string vortexName)
    {
        TTSetting lockedSetting;
        TTSetting setting = App.sGame.mLevelManager.GetLevelSaveRoot(levelName);
        if(setting.GetIfExists(vortexName + ".Locked", out lockedSetting)) {
            if(lockedSetting.Boolean == true) {
                setting.Set(vortexName + ".Locked", "False");
            }
        }
        else {
            setting.Set(vortexName + ".Locked", "False");
        }
    }

    /// <summary>
    /// A vortex that starts a path gets that path's start text. A plain vortex gets the deeper or
    /// normal unlocked text, and a path-change vortex gets the path text. Any other PathStart value
    /// returns null.
    /// </summary>
    private string GetDefaultMessageUnlocked()
    {
        string message = null;
        switch(PathStart) {
        case Attributes.Types.None:
            if(PathChange == Attributes.Types.None) {
                if(PathDirection == Vortex.PathDirections.Down) {
                    message = "TEXT_VORTEX_UNLOCKED_DEEPER";
                }
                else {
                    message = "TEXT_VORTEX_UNLOCKED";
                }
            }
            else {
                message = "TEXT_VORTEX_UNLOCKED_PATH";
            }
            break;
        case Attributes.Types.Energy:
            message = "TEXT_VORTEX_ENERGY_START";
            break;
        case Attributes.Types.Speed:
            message = "TEXT_VORTEX_SPEED_START";
            break;
        case Attributes.Types.Strength:
            message = "TEXT_VORTEX_STRENGTH_START";
            break;
        }
        return message;
    }

    /// <summary>
    /// Handler for the SpawnVortex script keyword. Arguments are case-insensitive key/value pairs,
    /// for example "Name V1 Position 100 200 Locked true". Each key consumes the values after it
    /// through ++i, so a key with no value throws IndexOutOfRangeException, and an unknown key
    /// throws.
    /// </summary>
    private static void SpawnVortexCB(string[] parameters)
    {
        string name = null;
        string type = "Vortex";
        string label = null;
        ZalsaLix.Vector2 position = new ZalsaLix.Vector2(256, 256);
        bool centreOnColony = true;
        Colony colony = null;
        bool locked = false;
        bool forceLocked = false;
        string message = null;
        bool forceMessage = false;

        for(int i = 0; i < parameters.Length; i++) {
            string param = parameters[i];

            if(String.Compare(param, "Type", true) == 0) {
                type = parameters[++i];
            }
            else if(String.Compare(param, "Name", true) == 0) {
                name = parameters[++i];
            }
            else if(String.Compare(param, "Position", true) == 0) {
                // A failed float.TryParse leaves 0 for that coordinate. An explicit position turns
                // off placing the vortex in the colony's empty space.
                float.TryParse(parameters[++i], out position.x);
                float.TryParse(parameters[++i], out position.y);
                centreOnColony = false;
            }
            else if(String.Compare(param, "Colony", true) == 0) {
                colony = Colony.GetColony(parameters[++i]);
            }
            else if(String.Compare(param, "Label", true) == 0) {
                label = parameters[++i];   
            }
            else if(String.Compare(param, "Locked", true) == 0) {
                // Records that the script stated the lock explicitly. A failed bool.TryParse
                // leaves false.
                bool.TryParse(parameters[++i], out locked);
                forceLocked = true;
            }
            else if(String.Compare(param, "Message", true) == 0) {
                message = parameters[++i];
                forceMessage = true;
            }
            else {
                throw new Exception("Unknown Parameter:" + param);
            }
        }

        if(name == null) {
            throw new Exception("No Vortex Name provided");
        }

        // An end-of-path vortex is not spawned at all once the player has completed that path. The
        // name is checked for Energy, then Strength, then Speed.
        if(type.Contains("End")) {
            if(type.Contains("Energy")) {
                if(App.sPlayerState.IsEnergyPathComplete()) {
                    return;
                }
            }
            else if(type.Contains("Strength")) {
                if(App.sPlayerState.IsStrengthPathComplete()) {
                    return;
                }
            }
            else if(type.Contains("Speed")) {
                if(App.sPlayerState.IsSpeedPathComplete()) {
                    return;
                }
            }
        }

        // A vortex already registered under this name is reused, keeping its position, colony and
        // label. Only the lock and message handling below is reapplied.
        Vortex vortex = App.sMobManager.FindMob(name) as Vortex;
        bool fromSave = (vortex != null);

        if(!fromSave) {
            if(colony != null) {
                if(centreOnColony) {
                    position = colony.GetEmptySpace();
                }
            }

            vortex = (Vortex)App.sMobManager.Create(type);
            vortex.Name = name;
            vortex.Activate(position, colony);
            vortex.Label = label;
        }

        // Path-change vortices always start from a locked request, whatever the script said.
        if(vortex.PathChange != Attributes.Types.None) {
            locked = true;
        }

        if(vortex.PathStart != Attributes.Types.None) {
            // Path-start vortices: once the game is complete they are always open. Before the
            // player picks a specialisation, a completed path stays shut. A locked request opens
            // only if the save says unlocked. A script that explicitly unlocks a locked vortex
            // opens it and saves the unlocked state.
            if(App.sPlayerState.IsGameComplete()) {
                vortex.SilentUnlock();
                forceMessage = true;
                message = vortex.GetDefaultMessageUnlocked();
            }
            else if(App.sPlayerState.AttributeSpecialisation == Attributes.Types.None) {
                if(App.sPlayerState.IsPathComplete(vortex.PathStart)) {
                    vortex.SilentLock();
                    forceMessage = true;
                    message = null;
                }
                else if(locked) {
                    TTSetting setting = App.sGame.mLevelManager.GetSaveRoot(false);
                    TTSetting lockedSetting;
                    if(setting.GetIfExists(name + ".Locked", out lockedSetting) && !lockedSetting.Boolean) {
                        vortex.SilentUnlock();
                        if(!forceMessage) {
                            forceMessage = true;
                            message = vortex.GetDefaultMessageUnlocked();
                        }
                    }
                    else {
                        vortex.SilentLock();
                    }
                }
                else if(vortex.mLocked && !locked) {
                    // Ok to unlock (or leave unlocked) 
                    if(forceLocked) {
                        vortex.SilentUnlock();
                        TTSetting setting = App.sGame.mLevelManager.GetSaveRoot(false);
                        setting.Set(name + ".Locked", "False");
                        if(!forceMessage) {
                            forceMessage = true;
                            message = vortex.GetDefaultMessageUnlocked();
                        }
                    }
                }
            }
            else {
                // Once a specialisation is chosen, only the vortex starting that same path opens.
                // Every other path start is locked with no message.
                if(vortex.mLocked && !locked) {
                    // Ok to unlock (or leave unlocked) 
                    if(forceLocked) {
                        TTSetting setting = App.sGame.mLevelManager.GetSaveRoot(false);
                        setting.Set(name + ".Locked", "False");
                    }
                }
                if(App.sPlayerState.AttributeSpecialisation == vortex.PathStart) {
                    vortex.SilentUnlock();
                    forceMessage = true;
                    vortex.GetDefaultMessageUnlocked();
                }
                else {
                    vortex.SilentLock();
                    forceMessage = true;
                    message = null;
                }
            }
        }
        else {
            // A locked request is overridden for the vortex the player arrived through, and for a
            // path change whose path is complete. forceLocked makes the unlocked state get saved.
            if(locked) {
                if(vortex.RawName == App.sGame.mLevelMapPanel.TargetLevelVortexName) {
                    locked = false;
                    forceLocked = true;
                }
                else if(vortex.PathChange != Attributes.Types.None) {
                    if(App.sPlayerState.IsPathComplete(vortex.PathChange)) {
                        locked = false;
                        forceLocked = true;
                    }
                }
            }
            TTSetting setting = App.sGame.mLevelManager.GetSaveRoot(false);
            if(locked) {
                TTSetting lockedSetting;
                // A vortex that has never been saved is recorded as locked, so later visits read
                // that state back. A saved False value turns the request into unlocked.
                if(!setting.GetIfExists(name + ".Locked", out lockedSetting)) {
                    lockedSetting = setting.Set(name + ".Locked", "True");
                }
                if(lockedSetting.Boolean) {
                    vortex.SilentLock();
                    if(!forceMessage) {
                        forceMessage = true;
                        message = vortex.PathChange == Attributes.Types.None ? (vortex.PathDirection == Vortex.PathDirections.Down ? "TEXT_VORTEX_LOCKED_DEEPER" : "TEXT_VORTEX_LOCKED") : "TEXT_VORTEX_LOCKED_PATH";
                    }
                }
                else {
                    locked = false;
                }
            }
            if(!locked) {
                vortex.SilentUnlock();
                if(forceLocked) {
                    // Forced to unlocked, so save it
                    setting.Set(name + ".Locked", "False");
                }
                if(!forceMessage) {
                    forceMessage = true;
                    message = null;
                }
            }
        }

        // The message is only replaced when some branch chose one (possibly null). Otherwise a
        // reused vortex keeps its current message.
        if(forceMessage) {
            vortex.mMessage = message;
        }
    }

    /// <summary>
    /// Down selects the "deeper" locked and unlocked texts. Up and None use the normal ones.
    /// </summary>
    public enum PathDirections
    {
        None,
        Up,
        Down,
    }
}
