/*
 * Selectable HUD buttons that turn a player tap into game-state changes: terraforming, jumping
 * through a portal, firing one of five artifact slots, pausing, reopening the last tutorial, and
 * equipping artifacts on a menu screen. The world buttons register an observer on an availability
 * state in Initialise. Their listener stores that value in m_State and fades the button in only
 * while it is both active and available. OnSelectObject is the tap handler: each one returns false
 * while the button is inactive, and otherwise reports whether the tap was handled, writing a
 * request state or calling a manager on success. Render draws on top of the base rendering and
 * skips its own drawing once a fade-out has finished.
 */
using System;

internal class HudTerraform : HudWorldSelection
{
    // Override

    public override void Initialise()
    {
        // The listener below is the only place in this class that updates m_State and starts
        // fades.
        App.sStateManager.AddObserver(StateManager.StateID.PlayerTerraformAvailable, TerraformAvailableListener);
    }

    public override void Render()
    {
        // Adds nothing to the base drawing; the terraform button has no highlight or sprite of its
        // own.
        base.Render();
    }

    public override bool OnSelectObject()
    {
        if (!m_Active)
        {
            return false;
        }

        // Availability is read from the state manager at tap time, not from m_State.
        bool available = App.sStateManager.GetBool(StateManager.StateID.PlayerTerraformAvailable);
        if (available)
        {
            // Setting PlayerTerraform to true is the request; the returned flag tells the caller
            // whether the tap was consumed.
            App.sStateManager.Set(StateManager.StateID.PlayerTerraform, true);
        }

        return available;
    }

    // Listener

    private void TerraformAvailableListener(object state)
    {
        // The cast expects the observer to pass a boxed bool; any other type throws
        // InvalidCastException.
        m_State = (bool)state;

        // Fades in only when the button is active and terraforming is available; a false state or
        // an inactive button both fade out.
        if (m_Active && m_State)
        {
            m_Transition.FadeIn();
        }
        else
        {
            m_Transition.FadeOut();
        }
    }
}

internal class HudPortal : HudWorldSelection
{
    // Override

    public override void Initialise()
    {
        App.sStateManager.AddObserver(StateManager.StateID.PlayerPortalAvailable, PortalAvailableListener);
    }

    public override void Render()
    {
        base.Render();

        // Once a fade-out has run to completion the button is invisible, so the highlight is not
        // drawn at all.
        if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
        {
            return;
        }

        // The highlight uses the transition alpha, so it fades together with the button.
        App.sHudManager.RenderSelectableHighlight(Position, m_Transition.Alpha());
    }

    public override bool OnSelectObject()
    {
        if (!m_Active) { return false; }
        bool available = App.sStateManager.GetBool(StateManager.StateID.PlayerPortalAvailable);
        if (available)
        {
            Vortex vortex = Vortex.sActiveVortex;
            if (vortex != null)
            {
                // A vortex whose type name contains End refuses the jump (false, with no state or
                // sound change) when the matching Energy, Strength or Speed path is already
                // complete; a vortex with none of those words, or no active vortex, falls through
                // to the jump.
                if (vortex.mTypeName.Contains("End"))
                {
                    if (vortex.mTypeName.Contains("Energy"))
                    {
                        if (App.sPlayerState.IsEnergyPathComplete())
                        {
                            return false;
                        }
                    }
                    else if (vortex.mTypeName.Contains("Strength"))
                    {
                        if (App.sPlayerState.IsStrengthPathComplete())
                        {
                            return false;
                        }
                    }
                    else if (vortex.mTypeName.Contains("Speed"))
                    {
                        if (App.sPlayerState.IsSpeedPathComplete())
                        {
                            return false;
                        }
                    }
                }
            }

            // Records the vortex the player leaves through as the last vortex of the current
            // level, before the continue point moves to the target level.
            App.sPlayerState.SetLevelLastVortex(App.sGame.mLevelMapPanel.LevelName, App.sGame.mLevelMapPanel.LevelVortexName);
            LevelNodeConfig Level = App.sGame.mLevelMapPanel.FindLevelNode(App.sGame.mLevelMapPanel.LevelName);
            if (Level != null)
            {
                // The current level's portal named after the current vortex supplies the target
                // level name.
                LevelPortalConfig portal = App.sGame.mLevelMapPanel.FindPortalNode(Level, App.sGame.mLevelMapPanel.LevelVortexName);
                if (portal != null)
                {
                    LevelNodeConfig TargetLevel = App.sGame.mLevelMapPanel.FindLevelNode(portal.m_TargetLevelName);
                    if (TargetLevel != null)
                    {
                        // Looks in the target level for the portal leading back to the current
                        // level; the player continues there and it becomes the target level's last
                        // vortex. With no such portal, or no node for the target level, the
                        // continue point gets the target level and an empty portal name.
                        LevelPortalConfig Portal = App.sGame.mLevelMapPanel.FindPortalNodeForLevel(TargetLevel, App.sGame.mLevelMapPanel.LevelName);
                        if (Portal == null)
                        {
                            App.sPlayerState.SetContinue(portal.m_TargetLevelName, "");
                        }
                        else
                        {
                            App.sPlayerState.SetContinue(portal.m_TargetLevelName, Portal.m_PortalName);
                            App.sPlayerState.SetLevelLastVortex(portal.m_TargetLevelName, Portal.m_PortalName);
                        }
                    }
                    else
                    {
                        App.sPlayerState.SetContinue(portal.m_TargetLevelName, "");
                    }
                }
            }
            // The jump request and the sound happen even when the level or portal lookup fails and
            // no continue point was written.
            App.sStateManager.Set(StateManager.StateID.PlayerPortal, true);
            // sound
            App.sSoundManager.Play("VortexJump", 1.0f, 0.0f, false, false);
        }
        return available;
    }

    // Listener

    private void PortalAvailableListener(object state)
    {
        m_State = (bool)state;

        // Same fade rule as the terraform button: visible only while active and available.
        if (m_Active && m_State)
        {
            m_Transition.FadeIn();
        }
        else
        {
            m_Transition.FadeOut();
        }
    }
}

internal class HudArtifact : HudWorldSelection
{
    // Member data

    static float[,] m_RotationOffsets = new float[,]
    {         
        { 0.00f, 0.00f, 0.00f, 0.00f, 0.00f }, // 0
        { -3.1415927f, 0.00f, 0.00f, 0.00f, 0.00f }, // 1
        { -2.8415928f, -3.4415927f, 0.00f, 0.00f, 0.00f }, // 2
        { -2.5415926f, -3.1415927f, -3.741593f, 0.00f, 0.00f }, // 3 
        { -2.241593f, -2.8415928f, -3.4415927f, -4.0415926f, 0.00f }, // 4
        { -1.9415927f, -2.5415926f, -3.1415927f, -3.741593f, -4.341593f }, // 5
    };

    // Override

    public override void Initialise()
    {
        // The observed state ID is PlayerArtifactRocketAvailable offset by ID - 9, the value used
        // as the artifact slot throughout this class, so each button follows its own slot's entry.
        int artifact_id = (ID - 9);
        App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifactRocketAvailable + artifact_id, ArtifactAvailableListener);
    }

    public override void Update(float time, Selection selected)
    {
        int collected = 0;
        int[] collected_slots = new int[5];
        int c = 0;
        for (int x = 0; x < 5; x++)
        {
            collected_slots[x] = -1;
        }
        // Packs the indices of filled artifact slots to the front of collected_slots, leaving -1
        // in the rest. Example: slots 0 and 3 filled gives {0, 3, -1, -1, -1} and collected = 2.
        for (int x = 0; x < 5; x++)
        {
            if (App.sPlayerState.GetArtifactSlot(x) != string.Empty)
            {
                collected_slots[c++] = x; collected++;
            }
        }

        int my_slot = ID - 9;
        int artidx = 0;
        // Finds this button's rank in the packed list: with slots 0 and 3 filled, the slot-3
        // button gets artidx 1 and reads m_RotationOffsets[2, 1]. A slot that is not filled keeps
        // artidx 0.
        for (int x = 0; x < 5; x++)
        {
            if (collected_slots[x] == my_slot)
            {
                artidx = x;
                break;
            }
        }

        // collected is at most 5, so the row index stays inside the six-row table.
        m_RootAngleOffset = m_RotationOffsets[collected, artidx];

        base.Update(time, selected);
    }

    public override void Render()
    {
        base.Render();

        if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
        {
            return;
        }

        ZalsaLix.Vector2 pos = new ZalsaLix.Vector2(m_RotatedPosition.x, m_RotatedPosition.y);
        // While selected, the stepped fade alpha replaces the transition alpha.
        float alpha = m_IsSelected ? m_FadeAlphaStepped : m_Transition.Alpha();
        ZalsaLix.Color c = new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 0.9f * alpha);

        App.sDrawing.SetLayer(Drawing.Layers.HudPlayer);

        int slot = ID - 9;
        Artifact is_collected = App.sPlayerState.GetArtifactInSlot(slot);
        // Nothing is drawn under the sprite for an empty slot. An unusable artifact gets a reddish
        // full-size circle first, and c stays red for the circle drawn next.
        if (is_collected != null)
        {
            if (!is_collected.Usable)
            {
                c = new ZalsaLix.Color(1.0f, 0.25f, 0.25f, 0.7f * alpha);
                App.sDrawing.Sprite((int)ResourceManager.Textures.UISoftCircle, Drawing.DrawTypes.RotateCenterHotspot, pos,
                    0.0f, HalfWidth, HalfWidth * 2.0f, c, c, 0.0f);
            }
            if (!is_collected.mActivated)
            {
                // A not-yet-activated artifact draws a three-quarter-size circle with alpha cut to
                // 70 percent; for a usable one that is 0.9 × 0.7 = 0.63 of the fade alpha.
                c.a = c.a * 0.7f;
                App.sDrawing.Sprite((int)ResourceManager.Textures.UISoftCircle, Drawing.DrawTypes.RotateCenterHotspot, pos,
                    0.0f, HalfWidth * 0.75f, HalfWidth * 0.75f * 2.0f, c, c, 0.0f);
            }
            else
            {                
                App.sDrawing.Sprite((int)ResourceManager.Textures.UISoftCircle, Drawing.DrawTypes.RotateCenterHotspot, pos,
                    0.0f, HalfWidth, HalfWidth * 2.0f, c, c, 0.0f);
            }
        }

        // The artifact sprite goes on a separate overlay layer from the circles drawn on
        // HudPlayer.
        App.sDrawing.SetLayer(Drawing.Layers.HudPlayerOverlay);

        if (m_SpriteInstance != null)
        {
            // m_SpriteInstance stays null until the listener has seen an available state with an
            // artifact in the slot, so a fresh button draws only the circles.
            m_SpriteInstance.Render(pos, 1.5f, 0.0f, alpha, 1.0f);
        }
    }

    public override bool OnSelectObject()
    {
        if (!m_Active) { return false; }

        int slot = ID - 9;
        Artifact is_collected = App.sPlayerState.GetArtifactInSlot(slot);
        // Refuses the tap for an empty slot or an unusable artifact before the availability state
        // is read.
        if (is_collected == null || is_collected.Usable == false)
        {
            return false;
        }

        bool available = App.sStateManager.GetBool(StateManager.StateID.PlayerArtifactRocketAvailable + slot);
        if (available)
        {
            // Firing is requested through the slot's own PlayerArtifactRocket entry, offset by
            // slot the same way as the availability ID.
            App.sStateManager.Set(StateManager.StateID.PlayerArtifactRocket + slot, true);
            // sound
            App.sSoundManager.Play("HudClick", 1.0f, 0.0f, false, false);
        }
        return available;
    }

    // Listener

    private void ArtifactAvailableListener(object state)
    {
        m_State = (bool)state;

        // The sprite is rebuilt on every available notification from the artifact now in the slot,
        // so a changed artifact shows its new sprite; an unavailable state keeps the previous
        // sprite instance.
        if (m_State)
        {
            int slot = ID - 9;
            Artifact artifact = App.sPlayerState.GetArtifactInSlot(slot);
            if (artifact != null)
            {
                // The prototype name is "Artifact" followed by the artifact's name, and the
                // explicit cast throws InvalidCastException if that prototype is another kind of
                // Mob.
                Mob p; App.sMobPrototypeManager.GetPrototype("Artifact" + artifact.mName, out p, true);
                ArtifactMob am = (ArtifactMob)p;
                // The captured sprite is preferred, with the plain sprite as fallback when it is
                // null.
                string sprite_name = (am.SpriteCaptured != null) ? am.SpriteCaptured : am.Sprite;
                App.sSpriteManager.GetSpriteDef(sprite_name, out m_SpriteDef);
                m_SpriteInstance = m_SpriteDef.CreateSpriteInstance();
                Team at = Team.GetTeam("Artifacts");
                Attributes attributes = new Attributes(1.0f, 1.0f, 1.0f);
                // Tints the new instance with the Artifacts team colours at unit attributes.
                m_SpriteDef.ProcessSpriteInstance(m_SpriteInstance, attributes, at.mColours);
            }
        }

        // Same fade rule as the other buttons: active and available fades in, anything else fades
        // out.
        if (m_Active && m_State)
        {
            m_Transition.FadeIn();
        }
        else
        {
            m_Transition.FadeOut();
        }
    }
}

internal class HudPause : HudScreenSelection
{
    // Override

    public override void Render()
    {
        base.Render();

        if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
        {
            return;
        }

        ZalsaLix.Vector2 pos = new ZalsaLix.Vector2(m_Position.x, m_Position.y);
        float alpha = m_IsSelected ? m_FadeAlphaStepped : m_Transition.Alpha();

        App.sDrawing.SetLayer(Drawing.Layers.HudText);

        if (m_SpriteInstance != null)
        {
            m_SpriteInstance.Render(pos, 1.0f, 0.0f, alpha, 1.0f);
        }
    }

    public override bool OnSelectObject()
    {
        if (!m_Active) { return false; }

        // With the player ship dead the tap still counts as handled, but no pause is requested and
        // no sound plays.
        if (App.sGame.mPlayerShip.IsAlive == false)
        {
            return true;
        }

        App.sStateManager.Set(StateManager.StateID.PlayerPause, true);
        // sound
        App.sSoundManager.Play("HudClick", 1.0f, 0.0f, false, false);

        return true;
    }
}

internal class HudHelp : HudScreenSelection
{
    // Override

    public override void Render()
    {
        base.Render();

        if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
        {
            return;
        }

        ZalsaLix.Vector2 pos = new ZalsaLix.Vector2(m_Position.x, m_Position.y);
        float alpha = m_IsSelected ? m_FadeAlphaStepped : m_Transition.Alpha();

        App.sDrawing.SetLayer(Drawing.Layers.HudText);

        if (m_SpriteInstance != null)
        {
            m_SpriteInstance.Render(pos, 1.0f, 0.0f, alpha, 1.0f);
        }
    }

    public override bool OnSelectObject()
    {
        if (!m_Active) { return false; }

        // As with pause, a dead ship swallows the tap without reopening the tutorial.
        if (App.sGame.mPlayerShip.IsAlive == false)
        {
            return true;
        }

        App.sHudManager.ShowLastTutorial();
        // sound
        App.sSoundManager.Play("HudClick", 1.0f, 0.0f, false, false);

        return true;
    }
}

internal class HudArtifactEquip : HudScreenSelection
{
    // enums

    public enum Modes : int
    {
        Uncollected = 0,
        CollectedUnselected = 1,
    }

    // Member Data

    private Modes m_Mode = HudArtifactEquip.Modes.Uncollected;
    /// <summary>
    /// Both flags are set from outside through the write-only Used and Equipped properties and only
    /// change the overlays drawn in Render.
    /// </summary>
    private bool m_Used = false;
    private bool m_Equipped = false;

    // Access

    public bool IsCollected()
    {
        return m_Mode != HudArtifactEquip.Modes.Uncollected;
    }

    public bool Used { set { m_Used = value; } }
    public bool Equipped { set { m_Equipped = value; } }

    // Override

    public override void Update(float time, Selection selected)
    {
        int collected = 0;
        int[] collected_slots = new int[5];
        int c = 0;
        for (int x = 0; x < 5; ++x)
        {
            collected_slots[x] = -1;
        }
        for (int x = 0; x < 5; ++x)
        {
            if (App.sPlayerState.GetArtifactSlot(x) != string.Empty)
            {
                collected_slots[c++] = x; collected++;
            }
        }

        int my_slot = ID;
        for (int x = 0; x < 5; x++)
        {
            if (collected_slots[x] == my_slot)
            {
                break;
            }
        }

        base.Update(time, selected);
    }

    public override void Render()
    {
        base.Render();

        if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
        {
            return;
        }

        ZalsaLix.Vector2 pos = new ZalsaLix.Vector2(m_Position.x, m_Position.y);
        float alpha = m_IsSelected ? m_FadeAlphaStepped : m_Transition.Alpha();
        // The display aspect ratio is passed to the sprite render here, while the HUD buttons
        // above pass 1.0.
        float ar = App.sDisplaySettings.AspectRatio();

        App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);

        float hw = 0.08f;
        // An uncollected slot draws a grey disc at 0.75 of the 0.08 half width (0.06) and returns,
        // so no sprite or overlay is drawn for it.
        if (m_Mode == Modes.Uncollected)
        {
            ZalsaLix.Color m = new ZalsaLix.Color(0.2f, 0.2f, 0.2f, 0.5f * alpha);
            hw *= 0.75f;
            App.sDrawing.Sprite((int)ResourceManager.Textures.UIHardCircle, Drawing.DrawTypes.RotateCenterHotspot, pos,
                0.0f, hw, hw * 2.0f, m, m, 0.0f);
            return;
        }
        else
        {
            ZalsaLix.Color m = new ZalsaLix.Color(0.2f, 0.2f, 0.2f, 0.7f * alpha);
            // A collected slot gets an outline ring at the full 0.08 half width under the sprite.
            App.sDrawing.Sprite((int)ResourceManager.Textures.UIOutline, Drawing.DrawTypes.RotateCenterHotspot, pos,
                0.0f, hw, hw * 2.0f, m, m, 0.0f);
        }

        // The sprite scale is read from the MenuManager.Artifact script setting on every frame and
        // multiplied by the resource manager's sprite-to-display factor.
        TTSetting artifact_setting = TTScript.Get("MenuManager.Artifact");
        float art_scale = artifact_setting.Get("SpriteScale").Real;
        if (m_SpriteInstance != null)
        {
            App.sDrawing.SetLayer(Drawing.Layers.Gui);
            m_SpriteInstance.Render(pos, art_scale * App.sResourceManager.mSpriteToDisplayScaler, 0.0f, alpha, ar);
            // Both overlays use a 0.1 half width, wider than the 0.08 outline: an unequipped
            // artifact gets a dark shade, a used one a red shade, and one that is both gets both,
            // red drawn second.
            if (!m_Equipped)
            {
                float m_halfwidth = 0.1f;
                ZalsaLix.Color cl = new ZalsaLix.Color(0.1f, 0.1f, 0.1f, 0.5f * alpha);
                App.sDrawing.Sprite((int)ResourceManager.Textures.UISoftCircle, Drawing.DrawTypes.RotateCenterHotspot, pos,
                    0.0f, m_halfwidth, m_halfwidth * 2.0f, cl, cl, 0.0f);
            }
            if (m_Used)
            {
                float m_halfwidth = 0.1f;
                ZalsaLix.Color cl = new ZalsaLix.Color(1.0f, 0.1f, 0.1f, 0.75f * alpha);
                App.sDrawing.Sprite((int)ResourceManager.Textures.UISoftCircle, Drawing.DrawTypes.RotateCenterHotspot, pos,
                    0.0f, m_halfwidth, m_halfwidth * 2.0f, cl, cl, 0.0f);
            }
        }
    }

    public override bool OnSelectObject()
    {
        if (!m_Active) { return false; }

        // Here the slot is ID itself, with no offset, unlike HudArtifact.
        int slot = ID;
        Artifact is_collected = App.sPlayerState.GetArtifactInSlot(slot);
        // Same rules as the HUD artifact button: an empty or unusable slot refuses, otherwise the
        // tap succeeds only while the slot's availability state is true.
        if (is_collected == null || is_collected.Usable == false)
        {
            return false;
        }

        bool available = App.sStateManager.GetBool(StateManager.StateID.PlayerArtifactRocketAvailable + slot);
        if (available)
        {
            App.sStateManager.Set(StateManager.StateID.PlayerArtifactRocket + slot, true);
            // sound
            App.sSoundManager.Play("HudClick", 1.0f, 0.0f, false, false);
        }
        return available;
    }

    // Listener

    public void ArtifactSpriteSetup(object state, bool collected)
    {
        // Public and not registered as an observer in this class, so the caller supplies both the
        // availability state and whether the slot is collected; the cast throws unless state is a
        // boxed bool.
        m_State = (bool)state;

        // The mode is reset from collected on every call, even when the state is false, so
        // Render's disc or outline matches the latest call.
        m_Mode = Modes.Uncollected;
        if (collected) { m_Mode = Modes.CollectedUnselected; }

        if (m_State)
        {
            if (collected)
            {
                // The artifact is looked up by the name of the ArtifactTypes value ID + 1; for
                // example, ID 0 looks up the name of enum value 1.
                Artifact artifact; App.sArtifactManager.GetArtifact(((Artifact.ArtifactTypes)ID+1).ToString(), out artifact);
                if (artifact != null)
                {
                    Mob p; App.sMobPrototypeManager.GetPrototype("Artifact" + artifact.mName, out p, true);
                    ArtifactMob am = (ArtifactMob)p;
                    string sprite_name = (am.SpriteCaptured != null) ? am.SpriteCaptured : am.Sprite;
                    App.sSpriteManager.GetSpriteDef(sprite_name, out m_SpriteDef);
                    m_SpriteInstance = m_SpriteDef.CreateSpriteInstance();
                    Team at = Team.GetTeam("Artifacts");
                    Attributes attributes = new Attributes(1.0f, 1.0f, 1.0f);
                    m_SpriteDef.ProcessSpriteInstance(m_SpriteInstance, attributes, at.mColours);
                }
            }

        }

        // Fades in only while active and available, as in the HUD buttons.
        if (m_Active && m_State)
        {
            m_Transition.FadeIn();
        }
        else
        {
            m_Transition.FadeOut();
        }
    }
}
