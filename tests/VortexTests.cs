using System;
using System.IO;
using Sce.PlayStation.Core.Input;
using Xunit;
using ZalsaLix;

/// <summary>
/// Vortex jumps, the level map, the three paths and the end of the game, driven by
/// touches on the running program. Hub: path starts EnergyPath 256,64 (spawned first), StrengthPath
/// 448,64, SpeedPath 64,64. A path's first level (E1, ST1, S1): Onward 256,200, ToHub 256,256; its
/// second (E2, ST2, S2): the path end 256,200, Back 256,256 (LevelNodes.cfg links them).
/// </summary>
public class VortexTests
{
    static PlayerShip Ship { get { return App.sGame.mPlayerShip; } }

    static void Fresh()
    {
        GameHost.ToMainMenu();
        GameHost.ToGame();
    }

    /// <summary>
    /// The game in progress if it is ready for the test, else one built by the given steps.
    /// </summary>
    static void Ready(Func<bool> ready, Action build)
    {
        GameHost.ToGame();
        if (!GameHost.Do(() => !App.sGame.IsPaused && ready()))
            build();
    }

    static Vortex Find(string name)
    {
        return App.sMobManager.FindMob(name) as Vortex;
    }

    static Vector2 At(string name)
    {
        return GameHost.Do(() => Find(name).mPosition);
    }

    static Vector2 ShipPosition()
    {
        return GameHost.Do(() => Ship.mPosition);
    }

    static void TapWorld(Vector2 world)
    {
        Vector2 s = GameHost.Do(() => App.sGame.mCamera.WorldToScreen(world));
        GameHost.Tap(s.x + 0.5f, s.y + 0.5f);
    }

    /// <summary>
    /// Flies into a vortex's range (out toward the middle first when the ship is already in it)
    /// and taps its portal marker as soon as it shows, before the ship drifts out again; false
    /// when no marker showed.
    /// </summary>
    static bool Enter(string name)
    {
        Vector2 v = At(name);
        if ((ShipPosition() - v).magnitude < 24)
            GameHost.FlyTo(v + new Vector2(v.x > 256 ? -40 : 40, 0));
        GameHost.FlyTo(v);
        bool available = GameHost.Until(() => App.sStateManager.GetBool(StateManager.StateID.PlayerPortalAvailable), 10);
        TapWorld(v);
        return available;
    }

    static GuiComponent MapButton(MessageId id)
    {
        return App.sGame.mLevelMapPanel.Find((int)id);
    }

    /// <summary>
    /// Play on the map; returns once the chosen level plays.
    /// </summary>
    static void Play(string level)
    {
        GameHost.Press(() => App.sGame.mLevelMapPanel, (int)MessageId.ButtonMapPlay);
        Assert.True(GameHost.Until(() => Level.sFilename == level && App.sGame.mState == Game.States.Playing && !App.sGame.mLoadingLevelPanel.IsActive(), 1500), "playing " + level);
    }

    /// <summary>
    /// Jumps and plays the target; entering a path (level 1) brings a tutorial, closed here.
    /// </summary>
    static void Travel(string vortex, string level)
    {
        Enter(vortex);
        Assert.True(GameHost.Until(() => App.sGame.mLevelMapPanel.IsActive(), 120), "map from " + vortex);
        Play(level);
        if (vortex.EndsWith("Path"))
            CloseTutorial();
    }

    static void CloseTutorial()
    {
        if (GameHost.Until(() => GameHost.Top<PopupTextFmtPanel>() != null, 90))
            GameHost.Press(GameHost.Top<PopupTextFmtPanel>, GuiIds.PopupText_Button1);
        Assert.True(GameHost.Until(() => !App.sGame.IsPaused));
    }

    [Fact]
    public void AVortexJumpOpensTheMapAndPlayArrivesAtTheTargetsLinkedVortex()
    {
        Fresh();
        // A new game arrives at the hub's first vortex.
        Assert.True((ShipPosition() - At("EnergyPath")).magnitude < 1);
        DateTime before = DateTime.UtcNow.AddSeconds(-1);

        Enter("EnergyPath");
        Assert.True(GameHost.Until(() => App.sGame.mLevelMapPanel.IsActive(), 120));
        Assert.Contains("Energy path: Energy Reach", GameHost.Do(() => App.sPlayerState.LogBin));
        // Vortex mode: progress saved, the target unlocked and selected, Play but no Back from a
        // path start.
        Assert.True(File.GetLastWriteTimeUtc(PlayerState.PROFILE_FILENAME) >= before);
        Assert.True(GameHost.Do(() => App.sPlayerState.IsLevelUnlocked("E1")));
        Assert.Equal("Energy Reach", GameHost.Do(() => App.sGame.mLevelMapPanel.StatisticsLevelName));
        Assert.True(GameHost.Do(() => MapButton(MessageId.ButtonMapPlay).IsVisible() && !MapButton(MessageId.ButtonMapBack).IsVisible()));

        Play("E1");
        // ToHub, not the first vortex Onward, is the one linked back to the hub.
        Assert.True((ShipPosition() - At("ToHub")).magnitude < 1);
        CloseTutorial();
    }

    [Fact]
    public void APathStartLocksTheShipOnItsPathAndItsEndCompletesItAndReturnsToTheHub()
    {
        Fresh();
        Travel("EnergyPath", "E1");
        Assert.Equal(Attributes.Types.Energy, GameHost.Do(() => App.sPlayerState.AttributeSpecialisation));
        Assert.Equal(1, GameHost.Do(() => App.sPlayerState.LevelUpIndex));

        Travel("Onward", "E2");
        Enter("EnergyEnd");
        Assert.True(GameHost.Until(() => App.sGame.mLevelMapPanel.IsActive(), 120));
        Assert.Equal("Hub", GameHost.Do(() => ((GuiButton)MapButton(MessageId.ButtonMapPlay)).Label));
        Assert.False(GameHost.Do(() => MapButton(MessageId.ButtonMapBack).IsVisible()));
        Play("Hub");

        Assert.True(GameHost.Do(() => App.sPlayerState.IsEnergyPathComplete() && !App.sPlayerState.IsReturnToHub()));
        Assert.Equal(Attributes.Types.None, GameHost.Do(() => App.sPlayerState.AttributeSpecialisation));
        Assert.Equal(0, GameHost.Do(() => App.sPlayerState.LevelUpIndex));
        // Back at the hub vortex the ship last left by.
        Assert.True((ShipPosition() - At("EnergyPath")).magnitude < 1);
    }

    [Fact]
    public void TheLastPathsEndCompletesTheGameAndShowsTheEndScreen()
    {
        Fresh();
        // The other two paths done, as their end vortices would have done.
        GameHost.Do(() => { App.sPlayerState.SetEnergyPathComplete(); App.sPlayerState.SetStrengthPathComplete(); });
        Travel("SpeedPath", "S1");
        Travel("Onward", "S2");
        Enter("SpeedEnd");
        Assert.True(GameHost.Until(() => App.sGame.mLevelMapPanel.IsActive(), 120));
        Play("Hub");

        Assert.True(GameHost.Until(() => GameHost.Top<GameCompleteMenuPanel>() != null, 120));
        Assert.True(GameHost.Do(() => App.sPlayerState.IsGameComplete() && App.sPlayerState.GameState == PlayerState.GameStates.Ending));
        GameHost.Press(GameHost.Top<GameCompleteMenuPanel>, (int)Components.Index.GameCompleteContinue);
        Assert.True(GameHost.Until(() => GameHost.Top<GameCompleteMenuPanel>() == null && GameHost.AppState() == App.State.Game && !App.sGame.IsPaused, 300));
    }

    [Fact]
    public void ALockedVortexDoesNotJump()
    {
        // On the energy path the hub's other path starts are locked.
        Ready(() => Level.sFilename == "Hub" && App.sMobManager.ActiveMobs.Exists(m => m is Vortex && ((Vortex)m).IsLocked), () =>
        {
            Fresh();
            Travel("EnergyPath", "E1");
            Travel("ToHub", "Hub");
        });
        string locked = GameHost.Do(() => App.sMobManager.ActiveMobs.Find(m => m is Vortex && ((Vortex)m).IsLocked).Name);

        Assert.False(Enter(locked));
        GameHost.Frames(30);
        Assert.False(GameHost.Do(() => App.sGame.mLevelMapPanel.IsActive()));
    }

    [Fact]
    public void TheEndVortexOfACompletedPathRefuses()
    {
        Ready(() => Level.sFilename == "E2" && Find("EnergyEnd") != null, () =>
        {
            Fresh();
            Travel("EnergyPath", "E1");
            Travel("Onward", "E2");
        });
        // Completed as if by another way while the ship is still before its end vortex.
        GameHost.Do(() => App.sPlayerState.SetEnergyPathComplete());

        Assert.True(Enter("EnergyEnd"));
        GameHost.Frames(30);
        Assert.False(GameHost.Do(() => App.sGame.mLevelMapPanel.IsActive()));
        Assert.Equal("E2", GameHost.Do(() => Level.sFilename));
    }
}
