using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Sce.PlayStation.Core.Input;
using Xunit;
using ZalsaLix;

/// <summary>
/// Playing a level in the entry level Hub, driven by touches on the running
/// program. Hub: the player colony Home around 256,256 (a new game arrives at the first vortex,
/// EnergyPath at 256,64), terraform tree at 256,320 (head leaf
/// about 10 above), rock at x 112-144 y 208-304, energy 10 at 256,170 and 110 at 360,160, an
/// enemy tree at 420,256, a seedling at 256,440, a health pickup at 360,360.
/// </summary>
public class PlayTests
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    static PlayerShip Ship { get { return App.sGame.mPlayerShip; } }

    /// <summary>
    /// A new game from the menus, so the level is as Hub.cfg populates it.
    /// </summary>
    static void Fresh()
    {
        GameHost.ToMainMenu();
        GameHost.ToGame();
    }

    /// <summary>
    /// The game in progress if it plays Hub with what the test needs still there, else a new one.
    /// </summary>
    static void InHub(Func<bool> ready)
    {
        GameHost.ToGame();
        if (!GameHost.Do(() => Level.sFilename == "Hub" && ready()))
            Fresh();
    }

    /// <summary>
    /// Level 1 of the plain path, where LevelUp.cfg makes the ring's filters available (a
    /// developer command).
    /// </summary>
    static void FiltersAvailable()
    {
        GameHost.Do(() => App.sPlayerState.SetPlayerLevelCB(new string[] { "None", "1" }));
        CloseTutorial();
    }

    /// <summary>
    /// Closes the tutorial the game shows when filters first become available, if it shows one.
    /// </summary>
    static void CloseTutorial()
    {
        if (GameHost.Until(() => GameHost.Top<PopupTextFmtPanel>() != null, 60))
            GameHost.Press(GameHost.Top<PopupTextFmtPanel>, GuiIds.PopupText_Button1);
        Assert.True(GameHost.Until(() => !App.sGame.IsPaused));
    }

    static Vector2 ShipPosition()
    {
        return GameHost.Do(() => Ship.mPosition);
    }

    /// <summary>
    /// Taps a world point, converted to GUI space through the game's camera.
    /// </summary>
    static void TapWorld(Vector2 world)
    {
        Vector2 s = GameHost.Do(() => App.sGame.mCamera.WorldToScreen(world));
        GameHost.Tap(s.x + 0.5f, s.y + 0.5f);
    }

    static object Hud(string field)
    {
        return typeof(HudManager).GetField(field, Any).GetValue(App.sHudManager);
    }

    /// <summary>
    /// Whether a HUD selection (a ring button) is shown.
    /// </summary>
    static bool Shown(HudManager.HudID id)
    {
        return GameHost.Do(() => IsShown(id));
    }

    static bool IsShown(HudManager.HudID id)
    {
        object selection = ((Array)Hud("m_HudSelections")).GetValue((int)id);
        Type t = selection.GetType();
        while (t.GetField("m_Active", Any) == null) t = t.BaseType;
        return (bool)t.GetField("m_Active", Any).GetValue(selection);
    }

    /// <summary>
    /// Whether the health meter is shown without a timeout, as the ship's selection shows it.
    /// </summary>
    static bool MetersShown()
    {
        return GameHost.Do(() =>
        {
            object meter = ((IList)Hud("m_Elements"))[0];
            return (bool)meter.GetType().GetProperty("BypassTime").GetValue(meter);
        });
    }

    /// <summary>
    /// Opens the ship's ring and taps one of its buttons once it has slid into place.
    /// </summary>
    static void RingButton(HudManager.HudID id)
    {
        GameHost.Frames(20);
        TapWorld(ShipPosition());
        Assert.True(GameHost.Until(() => IsShown(id)));
        GameHost.Frames(30);
        Vector2 button = GameHost.Do(() => ((Selection)((Array)Hud("m_HudSelections")).GetValue((int)id)).Position);
        TapWorld(button);
    }

    /// <summary>
    /// The enemy tree east of the start, null once it is gone (on the game thread).
    /// </summary>
    static Flora EnemyTree()
    {
        return App.sFloraManager.mFloraList.Find(f => f.IsAlive && (f.mPosition - new Vector2(420, 256)).magnitude < 1);
    }

    /// <summary>
    /// Blobs loose in the level plus the energy the ship carries.
    /// </summary>
    static float EnergyInPlay()
    {
        return ((IList)typeof(EnergyManager).GetField("mActiveEnergy", Any).GetValue(App.sEnergyManager)).Count + App.sPlayerState.CollectedEnergy;
    }

    /// <summary>
    /// Energy loose within reach of a point.
    /// </summary>
    static float EnergyAt(float x, float y)
    {
        float amount = 0;
        foreach (Energy e in (IList)typeof(EnergyManager).GetField("mActiveEnergy", Any).GetValue(App.sEnergyManager))
            if (e.mTerraformTree == null && (e.mPosition - new Vector2(x, y)).magnitude < 12)
                amount += e.mAmount;
        return amount;
    }

    static void Kill()
    {
        GameHost.Do(() => Ship.AttackedBy(null, 100000));
        Assert.False(GameHost.Do(() => Ship.IsAlive));
    }

    static PopupTextPanel DeathPopup()
    {
        return (PopupTextPanel)Hud("m_Popup");
    }

    [Fact]
    public void NewGameLoadsTheEntryLevelAtItsStartAndWritesTheFirstSave()
    {
        GameHost.ToMainMenu();
        DateTime before = DateTime.UtcNow.AddSeconds(-1);
        GameHost.ToGame();

        Assert.Equal(App.State.Game, GameHost.AppState());
        Assert.Equal("Hub", GameHost.Do(() => Level.sFilename));
        // With no vortex the ship arrives at Level.Player.StartPosition, in view.
        Vector2 start = GameHost.Do(() => TTScript.Get("Level.Player.StartPosition").Vector2);
        Vortex vortex = GameHost.Do(() => (Vortex)App.sMobManager.ActiveMobs.Find(m => m is Vortex));
        Vector2 arrival = vortex != null ? vortex.mPosition : start;
        Assert.True((ShipPosition() - arrival).magnitude < 1);
        Assert.True(GameHost.Do(() => Ship.IsActive && App.sGame.mCamera.WorldIsOnScreen(Ship.mPosition)));
        Assert.True(File.GetLastWriteTimeUtc(PlayerState.PROFILE_FILENAME) >= before);
    }

    [Fact]
    public void AHeldTouchSteersTheShipTheCameraFollowsAndTheRockStopsIt()
    {
        InHub(() => true);
        GameHost.Do(() => { App.sPlayerState.ControlMode = PlayerState.ControlModes.Touch; App.sPlayerState.UpdateControlMode(); });
        GameHost.FlyTo(new Vector2(256, 256));

        // Touch mode: held at the left edge, the ship flies west until the rock at x 112-144.
        GameHost.Do(() => GameHost.Touch(TouchStatus.Down, -0.45f, 0));
        GameHost.Frames(150);
        Vector2 held = ShipPosition();
        GameHost.Do(() => GameHost.Touch(TouchStatus.Up, -0.45f, 0));
        Assert.InRange(held.x, 144, 200);
        Assert.InRange(held.y, 220, 292);
        Assert.True(GameHost.Do(() => (App.sGame.mCamera.mPosition - Ship.mPosition).magnitude < 1));

        // Virtual pad: the first touch sets the pad, dragging right steers east.
        GameHost.Do(() => { App.sPlayerState.ControlMode = PlayerState.ControlModes.VirtualPad; App.sPlayerState.UpdateControlMode(); });
        GameHost.Frames(30);
        float x = ShipPosition().x;
        GameHost.Do(() => GameHost.Touch(TouchStatus.Down, 0, 0.2f));
        for (int i = 0; i < 45; i++) GameHost.Do(() => GameHost.Touch(TouchStatus.Move, 0.2f, 0.2f));
        GameHost.Do(() => GameHost.Touch(TouchStatus.Up, 0.2f, 0.2f));
        GameHost.Do(() => { App.sPlayerState.ControlMode = PlayerState.ControlModes.Touch; App.sPlayerState.UpdateControlMode(); });
        Assert.True(ShipPosition().x > x + 10);
    }

    [Fact]
    public void TappingTheShipOpensItsMetersAndRingAndTappingAgainClosesThem()
    {
        GameHost.ToGame();
        GameHost.Frames(20);
        Assert.False(Shown(HudManager.HudID.Artifact1));

        TapWorld(ShipPosition());
        Assert.True(MetersShown());
        Assert.True(Shown(HudManager.HudID.Artifact1) && Shown(HudManager.HudID.Artifact5));

        TapWorld(ShipPosition());
        Assert.False(MetersShown());
        Assert.False(Shown(HudManager.HudID.Artifact1));
    }

    [Fact]
    public void TheShipFiresOnlyAsTheRingsFilterAllowsAndKillsDropEnergy()
    {
        InHub(() => EnemyTree() != null);
        FiltersAvailable();
        RingButton(HudManager.HudID.Fire);
        Assert.Equal(PlayerState.AttackModes.None, GameHost.Do(() => App.sPlayerState.AttackMode));

        GameHost.FlyTo(new Vector2(390, 256));
        GameHost.Frames(45);
        Assert.True(GameHost.Do(() => EnemyTree().Health == EnemyTree().HealthMax));

        RingButton(HudManager.HudID.TargetTrees);
        Assert.Equal(PlayerState.AttackModes.Trees, GameHost.Do(() => App.sPlayerState.AttackMode));
        float energy = GameHost.Do(() => EnergyInPlay());
        Assert.True(GameHost.Until(() => EnemyTree() == null, 300));
        Assert.True(GameHost.Do(() => EnergyInPlay()) > energy);
    }

    [Fact]
    public void EnemyFireHurtsAndAfterDeathContinueRespawnsTheShip()
    {
        InHub(() => Ship.Health == Ship.HealthMax && App.sMobManager.ActiveMobs.Exists(m => m is Seedling && ((Seedling)m).IsAlive && (((Seedling)m).mPosition - new Vector2(256, 440)).magnitude < 1));
        GameHost.FlyTo(new Vector2(256, 420));
        Assert.True(GameHost.Until(() => Ship.Health < Ship.HealthMax, 120));

        PlayerShip dead = GameHost.Do(() => Ship);
        // The console is paused at death with no line showing, and shows lines again after Continue.
        HudConsole console = GameHost.Do(() => (HudConsole)typeof(HudManager).GetField("s_HudConsole", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        Assert.True(GameHost.Until(() => console.IsEmpty()));
        Kill();
        GameHost.Press(DeathPopup, GuiIds.PopupText_Button1);
        Assert.True(GameHost.Until(() => Ship != dead && Ship.IsAlive && !App.sGame.IsPaused));
        Assert.True((ShipPosition() - GameHost.Do(() => App.sPlayerState.RespawnPosition)).magnitude < 1);
        Assert.Equal(GameHost.Do(() => Ship.HealthMax), GameHost.Do(() => Ship.Health));
        GameHost.Do(() => HudManager.AddMessage("TEXT_MESSAGE_LEVEL_UP"));
        Assert.True(GameHost.Until(() => ((IList)typeof(HudConsole).GetField("m_VisibleMessages", Any).GetValue(console)).Count > 0, 120), "console line after Continue");
    }

    [Fact]
    public void QuitAfterDeathSavesAndReturnsToTheMenus()
    {
        GameHost.ToGame();
        Kill();
        DateTime before = DateTime.UtcNow.AddSeconds(-1);
        GameHost.Press(DeathPopup, GuiIds.PopupText_Button2);
        Assert.True(GameHost.Until(() => App.sMainMenuPanel.IsActive() && !App.sMainMenuPanel.Disabled, 600));
        Assert.True(File.GetLastWriteTimeUtc(PlayerState.PROFILE_FILENAME) >= before);
        Assert.False(GameHost.Do(() => App.sMainMenuPanel.Find(GuiIds.MainMenu_ContinueGame).Disabled));
    }

    [Fact]
    public void DeathInPermaDeathErasesTheProfile()
    {
        GameHost.ToMainMenu();
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_NewGame);
        Assert.True(GameHost.Until(() => GameHost.Top<PopupTextPanel>() != null || (App.sDifficultyMenuPanel != null && App.sDifficultyMenuPanel.IsActive())));
        if (GameHost.Do(() => GameHost.Top<PopupTextPanel>() != null))
            GameHost.Press(GameHost.Top<PopupTextPanel>, GuiIds.PopupText_Button1);
        try
        {
            GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyPermaDeath);
            GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyOK);
            GameHost.Press(GameHost.Top<PopupTextPanel>, GuiIds.PopupText_Button1);
            Assert.True(GameHost.Until(() => GameHost.AppState() == App.State.Game && App.sGame.mState == Game.States.Playing, 3000));
            Assert.True(File.Exists(PlayerState.PROFILE_FILENAME));

            Kill();
            Assert.True(GameHost.Until(() => App.sMainMenuPanel.IsActive() && !App.sMainMenuPanel.Disabled, 600));
            Assert.False(File.Exists(PlayerState.PROFILE_FILENAME));
        }
        finally
        {
            GameHost.Do(() => App.sPlayerState.DifficultyMode = PlayerState.DifficultyModes.Normal);
        }
    }

    [Fact]
    public void EnergyNearTheShipIsCollectedAndBankedIntoTheTerraformTree()
    {
        InHub(() => EnergyAt(256, 170) == 10 && App.sPlayerState.CollectedEnergy == 0 && !App.sPlayerState.IsLevelMax);
        float banked = GameHost.Do(() => App.sPlayerState.BankedEnergy);
        GameHost.FlyTo(new Vector2(256, 170));
        Assert.True(GameHost.Until(() => App.sPlayerState.CollectedEnergy == 10, 120));
        Assert.Equal(banked, GameHost.Do(() => App.sPlayerState.BankedEnergy));

        GameHost.FlyTo(new Vector2(256, 290));
        Assert.True(GameHost.Until(() => App.sPlayerState.CollectedEnergy == 0 && App.sPlayerState.BankedEnergy > banked + 9.99f, 300));
        Assert.Equal(banked + 10, GameHost.Do(() => App.sPlayerState.BankedEnergy), 2);
        // Every particle of a blob went to the tree: nothing is left counted as on its way.
        Assert.Equal(0f, GameHost.Do(() => App.sPlayerState.BankingEnergy));
    }

    [Fact]
    public void BankingPastTheNextLevelsCostLevelsTheShipUpOnItsPath()
    {
        InHub(() => EnergyAt(360, 160) == 110 && App.sPlayerState.LevelUpIndex == 0 && App.sPlayerState.CollectedEnergy == 0);
        float health = GameHost.Do(() => Ship.HealthMax);
        // The path a path-start vortex would lock.
        GameHost.Do(() => App.sPlayerState.AttributeSpecialisation = Attributes.Types.Energy);

        GameHost.FlyTo(new Vector2(360, 160));
        Assert.True(GameHost.Until(() => App.sPlayerState.CollectedEnergy >= 100, 300));
        GameHost.FlyTo(new Vector2(256, 290));
        Assert.True(GameHost.Until(() => App.sPlayerState.LevelUpIndex == 1, 300));

        Assert.True(GameHost.Do(() => Ship.HealthMax) > health);
        Assert.Equal(2, GameHost.Do(() => App.sPlayerState.MaxArtifactSlots));
        Assert.Equal(32f, GameHost.Do(() => Ship.EnergyAttractDistance));
        CloseTutorial();
    }

    [Fact]
    public void ADeadShipCannotOpenTheRing()
    {
        GameHost.ToGame();
        Kill();
        TapWorld(ShipPosition());
        GameHost.Frames(5);
        Assert.False(Shown(HudManager.HudID.Artifact1));
        Assert.False(MetersShown());
        GameHost.Press(DeathPopup, GuiIds.PopupText_Button1);
        Assert.True(GameHost.Until(() => Ship.IsAlive && !App.sGame.IsPaused));
    }

    [Fact]
    public void AHealthPickupIsRefusedAtFullHealth()
    {
        InHub(() => Ship.Health == Ship.HealthMax && App.sMobManager.ActiveMobs.Exists(m => m is Pickup && ((Pickup)m).PickupType == Pickup.PickupTypes.Health));
        Pickup pickup = GameHost.Do(() => (Pickup)App.sMobManager.ActiveMobs.Find(m => m is Pickup && ((Pickup)m).PickupType == Pickup.PickupTypes.Health));
        GameHost.FlyTo(pickup.mPosition, 2);
        GameHost.Frames(10);
        Assert.True(GameHost.Do(() => pickup.IsActive && !pickup.IsTrashed));
        Assert.Equal(GameHost.Do(() => Ship.HealthMax), GameHost.Do(() => Ship.Health));
    }
}
