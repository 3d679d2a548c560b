/*
 * Drives the developer tools of the running game through GameHost: each test enters a level with
 * InLevel, opens the developer panel with the L button, types lines into the devPrompt widget and
 * checks game state on the game thread. Pad holds buttons for one frame then releases them, and
 * Type sets the prompt then waits, so each step's effect is in place before the next assertion.
 * Tests that open the panel close it again with L, and the one that loads Demo_1 loads Hub back,
 * so a later InLevel finds the panel closed and a game in play.
 */
using System.Linq;
using Adventures;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;
using Tuna;
using Xunit;

/// <summary>
/// Developer jobs, run on a copy of Application/ with Debug.DeveloperMode and
/// Debug.HasGamePad on: the developer panel, the prompt, the debug pad bindings of Debug.cfg and
/// the editor camera, in the first debug level (Debug.Levels, Hub).
/// </summary>
[Trait("Category", "Developer")]
public class DeveloperTests
{
    /// <summary>
    /// Read off the current game, so it is only used inside GameHost.Do on the game thread.
    /// </summary>
    static UIGame Scene { get { return App.sGame.mUIGameScene; } }

    static T Widget<T>(string name) where T : Widget
    {
        // The lookup runs on the game thread while the cast to T runs on the test thread, so a
        // widget of the wrong type fails the test with an InvalidCastException.
        return (T)GameHost.Do(() => Scene.GetWidget(name));
    }

    /// <summary>
    /// In a level with the developer panel closed.
    /// </summary>
    static void InLevel()
    {
        GameHost.ToGame();
        // ToGame returns at once when a game is already playing, so the panel may still be open
        // from an earlier test; L closes it.
        if (GameHost.Do(() => App.sGame.mDevPanelActive))
            Pad(GamePadButtons.L);
    }

    /// <summary>
    /// Holds the buttons for one frame, then releases them.
    /// </summary>
    static void Pad(GamePadButtons buttons)
    {
        GameHost.Do(() => { GamePad.Queue(buttons); GamePad.Queue(0); });
        // The three frames give both the press and the release time to be handled before the
        // caller checks anything.
        GameHost.Frames(3);
    }

    /// <summary>
    /// Types a line at the developer prompt, as entering text there does.
    /// </summary>
    static void Type(string line)
    {
        GameHost.Do(() => { ((EditableText)Scene.GetWidget("devPrompt")).Text = line; });
        // Two frames let the line run before the caller checks its effect.
        GameHost.Frames(2);
    }

    static int Count(string type)
    {
        // Only active mobs whose type name matches exactly are counted, so callers take a count
        // before spawning and compare against it.
        return GameHost.Do(() => App.sMobManager.ActiveMobs.Count(m => m.mTypeName == type));
    }

    static bool Logged(string text)
    {
        // Any earlier console line containing the text also satisfies this, since the whole output
        // is searched.
        return GameHost.Do(() => TTDebug.sConsoleOutput.Any(l => l.Contains(text)));
    }

    [Fact]
    public void NewGameStartsInTheFirstDebugLevelAndLTogglesThePanel()
    {
        InLevel();
        Assert.Equal(GameHost.Do(() => LevelManager.mDebugLevelList[0]), GameHost.Do(() => Level.sFilename));
        Pad(GamePadButtons.L);
        Assert.True(GameHost.Do(() => App.sGame.mDevPanelActive && Scene.GetWidget("panelDev").Visible));
        Game.DevPanels first = GameHost.Do(() => App.sGame.mDevPanel);
        Pad(GamePadButtons.Select);
        // Select steps the panel forward through six, wrapping from the last to the first: first 5
        // gives 0; Start then steps back to first.
        Assert.Equal(((int)first + 1) % 6, (int)GameHost.Do(() => App.sGame.mDevPanel));
        Pad(GamePadButtons.Start);
        Assert.Equal(first, GameHost.Do(() => App.sGame.mDevPanel));
        Pad(GamePadButtons.L);
        Assert.False(GameHost.Do(() => App.sGame.mDevPanelActive || Scene.GetWidget("panelDev").Visible));
    }

    [Fact]
    public void AGeneralWidgetFreezesTheGame()
    {
        InLevel();
        Pad(GamePadButtons.L);
        GameHost.Do(() => ((PopupList)Scene.GetWidget("devMenu")).SelectedIndex = (int)Game.DevPanels.General);
        Assert.True(GameHost.Do(() => Scene.GetWidget("panelGeneral").Visible));
        GameHost.Do(() => ((PopupList)Scene.GetWidget("generalUpdateMode")).SelectedIndex = (int)Game.DevExecutionStates.Freeze);
        float time = GameHost.Do(() => App.sGame.LevelTime);
        GameHost.Frames(10);
        // With the update mode on Freeze, level time must not move over ten frames; Play lets it
        // advance again.
        Assert.Equal(time, GameHost.Do(() => App.sGame.LevelTime));
        GameHost.Do(() => ((PopupList)Scene.GetWidget("generalUpdateMode")).SelectedIndex = (int)Game.DevExecutionStates.Play);
        GameHost.Frames(10);
        Assert.True(GameHost.Do(() => App.sGame.LevelTime) > time);
        Pad(GamePadButtons.L);
    }

    [Fact]
    public void TypedCommandsChangeTheGameAndAreKeptInTheHistory()
    {
        InLevel();
        Pad(GamePadButtons.L);
        Type("LogStats true");
        Type("Speed 2");
        Pad(GamePadButtons.L);
        // With the panel closed the stats show the frame rate and the speed factor x2; up to 30
        // frames are allowed for them to refresh.
        Assert.True(GameHost.Until(() => TTDebug.StatsGetString().Contains("Fps:") && TTDebug.StatsGetString().Contains("x2"), 30));
        Pad(GamePadButtons.L);
        Type("Speed 1");
        Type("LogStats false");

        int pickups = Count("HealthPickup");
        Type("SpawnEntities Type HealthPickup Count 2 Position 300 300");
        // Exactly two pickups are added on top of the count taken before.
        Assert.Equal(pickups + 2, Count("HealthPickup"));

        Type("SetPlayerLevel Energy:2");
        Assert.Equal(Attributes.Types.Energy, GameHost.Do(() => App.sPlayerState.AttributeSpecialisation));
        Assert.Equal(2, GameHost.Do(() => App.sPlayerState.LevelUpIndex));

        Type("Load Demo_1");
        Assert.True(GameHost.Until(() => App.sGame.mState == Game.States.Playing && Level.sFilename == "Demo_1"));

        GameHost.Do(() => ((Button)Scene.GetWidget("devPromptPrev")).RaiseButtonAction());
        // The recalled line is expected in the prompt while the level stays Demo_1, so recalling a
        // line does not run it.
        Assert.Equal("SetPlayerLevel Energy:2", Widget<EditableText>("devPrompt").Text);
        Assert.Equal("Demo_1", GameHost.Do(() => Level.sFilename));
        // Loading Hub back leaves later tests in the level they expect.
        Type("Load Hub");
        Pad(GamePadButtons.L);
    }

    [Fact]
    public void ALineTheParserRejectsIsLoggedAndChangesNothing()
    {
        InLevel();
        Pad(GamePadButtons.L);
        Type("LogStats true");
        Type("Speed fast");
        // The rejected line is logged quoted with a trailing space, as the expected string shows.
        Assert.True(Logged("ERROR: \"Speed fast \""));
        Pad(GamePadButtons.L);
        GameHost.Frames(2);
        // No speed factor in the stats means the rejected Speed left the speed as it was.
        Assert.True(GameHost.Do(() => TTDebug.StatsGetString().Contains("Fps:") && !TTDebug.StatsGetString().Contains(" x")));
        Pad(GamePadButtons.L);
        Type("LogStats false");
        Pad(GamePadButtons.L);
    }

    [Fact]
    public void ABoundPadButtonRunsItsCommandAndSelectStartCyclesIt()
    {
        InLevel();
        int pickups = Count("HealthPickup");
        Pad(GamePadButtons.Select | GamePadButtons.Square);
        // Select with Square runs Square's current binding, which here spawns one HealthPickup.
        Assert.Equal(pickups + 1, Count("HealthPickup"));
        Pad(GamePadButtons.Select | GamePadButtons.Start | GamePadButtons.Square);
        // Adding Start moves Square to its next binding, and the change is logged.
        Assert.True(Logged("BindPad: Square : Freeze"));
        Pad(GamePadButtons.Select | GamePadButtons.Square);
        Assert.True(GameHost.Do(() => App.sGame.IsFrozen));
        Pad(GamePadButtons.Select | GamePadButtons.Square);
        // Pressing again and cycling once more leaves the game unfrozen for later tests.
        Pad(GamePadButtons.Select | GamePadButtons.Start | GamePadButtons.Square);
        Assert.False(GameHost.Do(() => App.sGame.IsFrozen));
    }

    [Fact]
    public void TheEditorCameraPansWithTheDPadAndPlayerModeRestoresIt()
    {
        InLevel();
        Pad(GamePadButtons.L);
        Type("CameraMode Editor");
        Pad(GamePadButtons.L);
        ZalsaLix.Vector2 start = GameHost.Do(() => App.sGame.mCamera.mPosition);
        float zoom = GameHost.Do(() => App.sGame.mCamera.mZoom);
        // Ten frames of Right with R held, then a release; the camera must move right by more than
        // 5 and its zoom must drop.
        GameHost.Do(() => { for (int i = 0; i < 10; i++) GamePad.Queue(GamePadButtons.Right | GamePadButtons.R); GamePad.Queue(0); });
        GameHost.Frames(12);
        Assert.True(GameHost.Do(() => App.sGame.mCamera.mPosition.x) > start.x + 5);
        Assert.True(GameHost.Do(() => App.sGame.mCamera.mZoom) < zoom);
        Pad(GamePadButtons.L);
        Type("CameraMode Player");
        Pad(GamePadButtons.L);
        Assert.Equal(zoom, GameHost.Do(() => App.sGame.mCamera.mZoom));
        // Player mode restores the zoom exactly and, within five frames, lines the camera's x up
        // with the ship.
        Assert.True(GameHost.Until(() => App.sGame.mCamera.mPosition.x == App.sGame.mPlayerShip.mPosition.x, 5));
    }
}
