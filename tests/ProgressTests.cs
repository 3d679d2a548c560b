/*
 * Drives the running program through GameHost to check the pickup script's messages, tutorials,
 * the pause and progress menus, Quit, music and the saved profile. Most reads of game state run
 * inside GameHost.Do, and many reach private fields by reflection through Field. TakePickup sets
 * up the state several tests need: a new Hub game, the pickup taken, and both popups it opens
 * closed in order. ReadProfile checks the save file's length and checksum framing before returning
 * its text, and the last two tests rely on that layout.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Input;
using Xunit;
using ZalsaLix;

/// <summary>
/// Messages, story and tutorials, the pause menu and its progress log and Quit, sound and the
/// profile, driven by touches on the running program. Hub's
/// OnPickup script shows a Message, a PlayerMessage, a StoryMessagePopup and a Tutorial when the
/// health pickup at 360,360 is taken.
/// </summary>
public class ProgressTests
{
    /// <summary>
    /// Covers public, non-public, instance and static members, so Field reaches private fields of
    /// either kind; a static field takes null as its owner.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    const string Story = "IMAGE_PlayerNone TEXT_STORY_HUB_CHATTER";
    const string Tutorial = "TEXT_TUTORIAL_PICKUP_FORMAT";

    static PlayerShip Ship { get { return App.sGame.mPlayerShip; } }

    /// <summary>
    /// GetField returns null for a name it cannot find, so a misspelt field fails the test with a
    /// NullReferenceException instead of an assertion message.
    /// </summary>
    static object Field(Type type, object owner, string name)
    {
        return type.GetField(name, Any).GetValue(owner);
    }

    static PauseMenuPanel Pause { get { return App.sGame.mPauseMenuPanel; } }

    /// <summary>
    /// A new game in Hub, the ship hurt and flown (a held touch toward the health pickup, scaled
    /// clear of the HUD icons) until taking it runs OnPickup.
    /// </summary>
    static void TakePickup()
    {
        GameHost.ToMainMenu();
        GameHost.ToGame();
        // The first active health pickup's position is read once, so the flight aims at where it
        // stood when the game began.
        Vector2 pickup = GameHost.Do(() => ((Pickup)App.sMobManager.ActiveMobs.Find(m => m is Pickup && ((Pickup)m).PickupType == Pickup.PickupTypes.Health)).mPosition);
        GameHost.Do(() => Ship.AttackedBy(null, 20));
        // Only the first touch is sent as Down; every later frame sends Move, so the touch stays
        // held throughout.
        bool down = false;
        try
        {
            Assert.True(GameHost.Until(() =>
            {
                // The script's hub-pickup message reaching the log bin is the sign that the pickup
                // was taken.
                if (App.sPlayerState.LogBin.Contains("TEXT_MESSAGE_HUB_PICKUP"))
                    return true;
                Vector2 s = App.sGame.mCamera.WorldToScreen(pickup);
                // This clamps the touch to at most 0.35 from the origin along the same direction,
                // e.g. (0.7, 0.2) is scaled by 0.5 to (0.35, 0.1); points already inside keep a
                // factor of 1.
                s *= Math.Min(1, 0.35f / Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
                GameHost.Touch(down ? TouchStatus.Move : TouchStatus.Down, s.x, s.y);
                down = true;
                return false;
            }, 900), "script ran");
        }
        finally
        {
            // Done in finally, so the touch is released even when the flight times out and does
            // not stay held into later tests.
            GameHost.Do(() => GameHost.Touch(TouchStatus.Up, 0, 0));
        }
        // The tutorial opens first; the story popup waits until the game is unpaused.
        ClosePopup("TEXT_TUTORIAL_PICKUP_TITLE");
        ClosePopup("TEXT_STORY_HUB_TITLE");
    }

    static string PopupTitle()
    {
        PopupTextFmtPanel popup = GameHost.Top<PopupTextFmtPanel>();
        // Component 93 of the popup is read as its title label; null means no popup is on top.
        return popup == null ? null : popup.Find(93).Label;
    }

    static string Text(string id)
    {
        return GameHost.Do(() => App.sLocale.GetText(id));
    }

    /// <summary>
    /// Waits for the popup with the title, then closes it.
    /// </summary>
    static void ClosePopup(string title)
    {
        Assert.True(GameHost.Until(() => GameHost.Top<PopupTextFmtPanel>() != null, 300), "popup " + title);
        PopupTextFmtPanel popup = GameHost.Do(() => GameHost.Top<PopupTextFmtPanel>());
        // Titles are compared as locale text, so the key passed in is looked up first.
        Assert.Equal(Text(title), GameHost.Do(() => PopupTitle()));
        GameHost.Press(() => popup, GuiIds.PopupText_Button1);
        // Waiting for the popup to go inactive keeps the next check from seeing the one that is
        // closing.
        Assert.True(GameHost.Until(() => !popup.IsActive()));
    }

    static void OpenPause()
    {
        // Taps the pause icon near the top-right corner in normalised screen coordinates.
        GameHost.Tap(0.965f, 0.06f);
        // Presses are made only once the panel is enabled and the app is in Panel state.
        Assert.True(GameHost.Until(() => Pause.IsActive() && !Pause.Disabled && GameHost.AppState() == App.State.Panel), "pause menu");
    }

    [Fact]
    public void ScriptMessagesShowInTheConsoleAndChatterAndTheStoryPopupOnce()
    {
        TakePickup();
        // s_HudConsole is static, hence the null owner.
        HudConsole console = GameHost.Do(() => (HudConsole)Field(typeof(HudManager), null, "s_HudConsole"));
        Assert.False(GameHost.Do(() => console.IsEmpty()));
        Assert.Contains(Story, GameHost.Do(() => App.sPlayerState.StoryBin));
        Assert.Contains("TEXT_STORY_HUB_FORMAT", GameHost.Do(() => App.sPlayerState.StoryBin));
        // Log entries join an image id and a text id with a space.
        Assert.Contains("IMAGE_MotherTree TEXT_MESSAGE_FIRST_PICKUP", GameHost.Do(() => App.sPlayerState.LogBin));

        // The script again: the story popup and tutorial were seen, so nothing opens.
        GameHost.Do(() => Level.sScript.Call("OnPickup", false));
        // Until returns false when its limit runs out, so this proves no popup opened within 120.
        Assert.False(GameHost.Until(() => GameHost.Top<PopupTextFmtPanel>() != null, 120));
        // Assert.Single shows the second script run added no duplicate story entry.
        Assert.Single(GameHost.Do(() => App.sPlayerState.StoryBin.FindAll(s => s == Story)));
    }

    [Fact]
    public void ATutorialIsRecordedShownOnceAndHelpReplaysIt()
    {
        TakePickup();
        Assert.Contains(Tutorial, GameHost.Do(() => App.sPlayerState.TutorialsBin));

        GameHost.Do(() => HudManager.AddTutorial(Tutorial));
        Assert.False(GameHost.Until(() => GameHost.Top<PopupTextFmtPanel>() != null, 120), "seen twice, shown once");
        Assert.Single(GameHost.Do(() => App.sPlayerState.TutorialsBin.FindAll(s => s == Tutorial)));

        // The Help icon's screen position comes from the private m_HudSelections array, indexed by
        // HudID.Help, and is tapped as it stands.
        Vector2 help = GameHost.Do(() => ((Selection)((Array)Field(typeof(HudManager), App.sHudManager, "m_HudSelections")).GetValue((int)HudManager.HudID.Help)).Position);
        GameHost.Tap(help.x, help.y);
        // Replaying a tutorial through Help also pauses the game.
        Assert.True(GameHost.Until(() => PopupTitle() == App.sLocale.GetText("TEXT_TUTORIAL_PICKUP_TITLE") && App.sGame.IsPaused), "help replay");
        ClosePopup("TEXT_TUTORIAL_PICKUP_TITLE");
        Assert.True(GameHost.Until(() => !App.sGame.IsPaused));
    }

    [Fact]
    public void ThePauseIconPausesTheGameAndItsSoundAndResumeReturns()
    {
        GameHost.ToGame();
        OpenPause();
        // Pausing must also set the sound manager's m_StreamPaused.
        Assert.True(GameHost.Do(() => App.sGame.IsPaused && (bool)Field(typeof(SoundManager), App.sSoundManager, "m_StreamPaused")));
        GameHost.Press(() => Pause, 66);
        Assert.True(GameHost.Until(() => !App.sGame.IsPaused && GameHost.AppState() == App.State.Game), "resumed");
        Assert.False(GameHost.Do(() => (bool)Field(typeof(SoundManager), App.sSoundManager, "m_StreamPaused")));
    }

    [Fact]
    public void ProgressOpensTheStoryAndLevelLogsWithTheirEntries()
    {
        TakePickup();
        OpenPause();
        // Component 65 of the pause menu leads to the progress menu whose buttons are pressed
        // next.
        GameHost.Press(() => Pause, 65);
        foreach (int button in new[] { GuiIds.ProgressMenu_Story, GuiIds.ProgressMenu_Level })
        {
            GameHost.Press(() => App.sProgressMenuPanel, button);
            Assert.True(GameHost.Until(() => GameHost.Top<HistoryLog>() != null && !GameHost.Top<HistoryLog>().Disabled), "log " + button);
            HistoryLog log = GameHost.Do(() => GameHost.Top<HistoryLog>());
            // The Story button must open Story mode and the Level button Log mode.
            Assert.Equal(button == GuiIds.ProgressMenu_Story ? HistoryLog.Modes.Story : HistoryLog.Modes.Log, GameHost.Do(() => (HistoryLog.Modes)Field(typeof(HistoryLog), log, "m_Mode")));
            // The entries are the components of the log's component 18.
            IList entries = GameHost.Do(() => (IList)Field(typeof(GuiPanel), log.Find(18), "m_Components"));
            Assert.NotEmpty(entries);
            // Every entry reads as text, none as a locale key (a text is shown through the locale).
            foreach (object entry in entries)
                if (entry is GuiTextScroll)
                    Assert.DoesNotContain("TEXT_", GameHost.Do(() => App.sLocale.GetText((string)Field(typeof(GuiTextScroll), entry, "m_Text"))));
            // Component 19 closes the log; the loop waits until it is gone before pressing the
            // next button.
            GameHost.Press(() => log, 19);
            Assert.True(GameHost.Until(() => GameHost.Top<HistoryLog>() == null));
        }
        GameHost.Press(() => App.sProgressMenuPanel, GuiIds.ProgressMenu_Back);
        Assert.True(GameHost.Until(() => Pause.IsActive() && !Pause.Disabled), "back to pause");
    }

    [Fact]
    public void QuitAsksCancelStaysAndConfirmSavesAndShowsTheMainMenu()
    {
        GameHost.ToGame();
        OpenPause();
        GameHost.Press(() => Pause, 69);
        // The method group is passed, so the popup is looked up when the press is made, after Quit
        // has opened it.
        GameHost.Press(GameHost.Top<PopupTextPanel>, GuiIds.PopupText_Button2);
        Assert.True(GameHost.Until(() => Pause.IsActive() && !Pause.Disabled && App.sGame.IsPaused), "cancel stays");

        // The second taken off allows for file write times coarser than DateTime.UtcNow.
        DateTime before = DateTime.UtcNow.AddSeconds(-1);
        GameHost.Press(() => Pause, 69);
        GameHost.Press(GameHost.Top<PopupTextPanel>, GuiIds.PopupText_Button1);
        // Confirming saves and tears down the game, so a longer limit of 3000 is used.
        Assert.True(GameHost.Until(() => App.sMainMenuPanel != null && App.sMainMenuPanel.IsActive() && !App.sMainMenuPanel.Disabled, 3000), "main menu");
        Assert.True(File.GetLastWriteTimeUtc(PlayerState.PROFILE_FILENAME) >= before);
        // mActive being false shows the game itself was shut down, not just hidden.
        Assert.False(GameHost.Do(() => App.sGame.mActive));
    }

    [Fact]
    public void MenuAndLevelMusicPlayAndAButtonStartsItsClick()
    {
        GameHost.ToMainMenu();
        object frontEnd = GameHost.Do(() => ((IDictionary)Field(typeof(SoundManager), App.sSoundManager, "m_MusicGroups"))["FrontEnd"]);
        // Assert.Same checks that the very group object from m_MusicGroups is the one streaming.
        Assert.Same(frontEnd, GameHost.Do(() => Field(typeof(SoundManager), App.sSoundManager, "m_StreamGroup")));
        Assert.Equal(BgmStatus.Playing, GameHost.Do(() => ((BgmPlayer)Field(typeof(SoundManager), App.sSoundManager, "m_BgmPlayer")).Status));

        GameHost.ToGame();
        object game = GameHost.Do(() => ((IDictionary)Field(typeof(SoundManager), App.sSoundManager, "m_MusicGroups"))["Game"]);
        // The level music may switch some frames after the game starts, so this waits.
        Assert.True(GameHost.Until(() => Field(typeof(SoundManager), App.sSoundManager, "m_StreamGroup") == game), "level music");
        // The difficulty OK press that started the game.
        IDictionary sounds = GameHost.Do(() => (IDictionary)Field(typeof(SoundManager), App.sSoundManager, "m_SoundDefinitions"));
        IList voices = GameHost.Do(() => (IList)Field(typeof(SoundDefinition), sounds["ButtonClick"], "m_ActiveVoices"));
        // With no active voice the result is Stopped and the assertion fails.
        Assert.Equal(SoundStatus.Playing, GameHost.Do(() => voices.Count > 0 ? ((SoundVoice)voices[0]).Player.Status : SoundStatus.Stopped));
    }

    /// <summary>
    /// The profile as SaveProgress lays it out: payload length, payload, 15-bit byte sum.
    /// </summary>
    static string ReadProfile()
    {
        byte[] file = File.ReadAllBytes(PlayerState.PROFILE_FILENAME);
        // The first four bytes hold the payload length.
        int length = BitConverter.ToInt32(file, 0);
        // A 100-byte payload, for example, must give a 106-byte file: length, payload and a
        // two-byte sum.
        Assert.Equal(file.Length, 4 + length + 2);
        short sum = 0;
        // The short sum wraps silently, since C# arithmetic is unchecked by default.
        for (int i = 4; i < 4 + length; i++)
            sum += file[i];
        // Only the low 15 bits are compared, e.g. a byte total of 40000 (0x9C40) gives 0x1C40, or
        // 7232.
        Assert.Equal(sum & 0x7fff, BitConverter.ToInt16(file, 4 + length));
        return Encoding.UTF8.GetString(file, 4, length);
    }

    [Fact]
    public void QuitSavesTheProfileThatContinueRestores()
    {
        TakePickup();
        GameHost.ToMainMenu();
        // In the profile the image and text ids are joined with '@', not the space used in
        // StoryBin.
        Assert.Contains("IMAGE_PlayerNone@TEXT_STORY_HUB_CHATTER", ReadProfile());

        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_ContinueGame);
        Assert.True(GameHost.Until(() => GameHost.AppState() == App.State.Game && App.sGame.mState == Game.States.Playing, 3000), "continued");
        Assert.Contains(Story, GameHost.Do(() => App.sPlayerState.StoryBin));
        Assert.Contains("TEXT_STORY_HUB_FORMAT", GameHost.Do(() => App.sPlayerState.StoryBin));
        // Returning to the main menu leaves the next test a known start.
        GameHost.ToMainMenu();
    }

    [Fact]
    public void ContinueRefusesADamagedProfileAndStartsANewGame()
    {
        TakePickup();
        GameHost.ToMainMenu();
        byte[] file = File.ReadAllBytes(PlayerState.PROFILE_FILENAME);
        // Flipping the lowest bit of a payload byte changes the byte sum by one, so the stored
        // checksum no longer matches.
        file[10] ^= 0x01;
        File.WriteAllBytes(PlayerState.PROFILE_FILENAME, file);

        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_ContinueGame);
        Assert.True(GameHost.Until(() => GameHost.AppState() == App.State.Game && App.sGame.mState == Game.States.Playing, 3000), "new game");
        // A refused profile gives a new game in Hub with no tutorial recorded.
        Assert.Equal("Hub", GameHost.Do(() => Level.sFilename));
        Assert.DoesNotContain(Tutorial, GameHost.Do(() => App.sPlayerState.TutorialsBin));
        GameHost.ToMainMenu();
    }
}
