/*
 * These tests drive the running program's front-end menus through GameHost. They press GUI
 * controls by id, wait with Until for panels to become active and enabled, and read state on the
 * game thread through Do. Every test starts from the main menu, and all tests share one program
 * instance, its player state and its files on disk. Several tests therefore put back what they
 * changed, such as the profile, difficulty mode, volumes, control mode and seen tutorials.
 * Profiles are written and erased with the program's own routines, and the preferences and profile
 * files are checked directly on disk.
 */
using System.IO;
using System.Reflection;
using Sce.PlayStation.Core.Input;
using Xunit;

/// <summary>
/// Front-end menu jobs and the preferences, driven by touches on the running
/// program.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// These reuse the program's own file names, so the File checks look at the same files its save
    /// code writes and erases.
    /// </summary>
    const string Profile = PlayerState.PROFILE_FILENAME;
    const string Preferences = PlayerState.PREFERENCES_FILENAME;

    /// <summary>
    /// Writes a profile with the program's own save routine and shows the main menu again, which
    /// is when it looks for one.
    /// </summary>
    static void SaveProfile()
    {
        GameHost.Do(() =>
        {
            App.sPlayerState.NewGame();
            App.sPlayerState.SaveProgress(false);
            // Called inside the same game-thread block as the save, so the menu rebuilds with the
            // new file already on disk.
            App.sMainMenuPanel.Show();
        });
        // Returning through ToMainMenu lets the caller continue from the main menu, as every test
        // expects.
        GameHost.ToMainMenu();
    }

    static bool InLevel(string name)
    {
        // True only once the level is playing, not merely chosen, so Until waits through loading;
        // the name check is a substring match, so "Hub" also matches any longer name containing
        // it.
        return GameHost.AppState() == App.State.Game && App.sGame.mState == Game.States.Playing && Level.sFilename.Contains(name);
    }

    static void DeleteProfile()
    {
        // Mirrors SaveProfile: the menu is shown again after erasing, so Continue and the New Game
        // prompt see that no profile is left.
        GameHost.Do(() =>
        {
            App.sPlayerState.EraseProgress();
            App.sMainMenuPanel.Show();
        });
        GameHost.ToMainMenu();
    }

    /// <summary>
    /// Touch down at one point of a slider, move to another and lift there.
    /// </summary>
    static void Drag(GuiPanel panel, int id, float from, float to)
    {
        // The control's rect is read on the game thread and is relative to its panel, so the
        // panel's own position is added below.
        GuiRect r = GameHost.Do(() => panel.Find(id).Rect);
        float y = panel.Rect.Y + r.CentreY - 0.5f;
        // Fractions run across the control's width; for example, from 0.9 on a control 200 wide
        // with Left 40 gives 220 from the panel's left edge.
        float x0 = panel.Rect.X + r.Left + r.Width * from - 0.5f;
        float x1 = panel.Rect.X + r.Left + r.Width * to - 0.5f;
        // All three touches share ID 0 and are queued in one block, so the panel sees one unbroken
        // down, move and up gesture in that order.
        GameHost.Do(() =>
        {
            Touch.Queue(new TouchData { ID = 0, Status = TouchStatus.Down, X = x0, Y = y });
            Touch.Queue(new TouchData { ID = 0, Status = TouchStatus.Move, X = x1, Y = y });
            Touch.Queue(new TouchData { ID = 0, Status = TouchStatus.Up, X = x1, Y = y });
        });
        // These frames let the panel process the queued gesture before the caller reads any value
        // it sets.
        GameHost.Frames(4);
    }

    [Fact]
    public void MainMenuOpensOptionsAndTakesInputAgainOnReturn()
    {
        GameHost.ToMainMenu();
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_Options);
        // The options panel is checked for null because the field can be null before the menu is
        // first opened; Until keeps polling until it is active and accepting input.
        Assert.True(GameHost.Until(() => App.sOptionsMenuPanel != null && App.sOptionsMenuPanel.IsActive() && !App.sOptionsMenuPanel.Disabled));
        // While options is in front, the main menu stays disabled, which the last step checks is
        // undone on return.
        Assert.True(GameHost.Do(() => App.sMainMenuPanel.Disabled));
        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Back);
        GameHost.ToMainMenu();
        Assert.True(GameHost.Until(() => !App.sOptionsMenuPanel.IsActive()));
    }

    [Fact]
    public void ContinueStaysDisabledWithoutAProfile()
    {
        GameHost.ToMainMenu();
        // The profile is erased and the menu rebuilt first, so the Continue check does not depend
        // on what earlier tests left.
        DeleteProfile();
        Assert.True(GameHost.Do(() => App.sMainMenuPanel.Find(GuiIds.MainMenu_ContinueGame).Disabled));
    }

    [Fact]
    public void NewGameOverAProfileAsksFirstAndCancelKeepsIt()
    {
        GameHost.ToMainMenu();
        SaveProfile();
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_NewGame);
        // Button2 of the confirmation popup is the cancel choice; it must neither erase the
        // profile nor open the difficulty menu.
        GameHost.Press(GameHost.Top<PopupTextPanel>, GuiIds.PopupText_Button2);
        GameHost.ToMainMenu();
        Assert.True(File.Exists(Profile));
        Assert.Null(GameHost.Do(() => GameHost.Top<DifficultyMenuPanel>()));
        // Cleanup, so later tests do not find this profile.
        DeleteProfile();
    }

    [Fact]
    public void ContinueLoadsTheProfileAndEntersTheSavedLevel()
    {
        // The profile comes from a game, as Continue needs the game state it saves.
        GameHost.ToMainMenu();
        DeleteProfile();
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_NewGame);
        // OK with the default selection starts a game that writes a profile, which Continue needs.
        GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyOK);
        // The 1800-frame limit allows for level loading.
        Assert.True(GameHost.Until(() => InLevel("Hub"), 1800), "in Hub");
        // The added tutorial marks this session's state, so finding it after Continue shows the
        // saved state was loaded back.
        GameHost.Do(() => App.sPlayerState.AddTutorialBin("TEXT_TUTORIAL_FILTERS_FORMAT"));
        GameHost.ToMainMenu();

        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_ContinueGame);
        Assert.True(GameHost.Until(() => InLevel("Hub"), 1800), "in Hub again");
        Assert.Contains("TEXT_TUTORIAL_FILTERS_FORMAT", GameHost.Do(() => App.sPlayerState.TutorialsBin));
        GameHost.ToMainMenu();
        DeleteProfile();
    }

    [Fact]
    public void NewGameOverwriteErasesTheProfileAndOkStartsTheGameAtTheChosenDifficulty()
    {
        GameHost.ToMainMenu();
        SaveProfile();
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_NewGame);
        // Button1 confirms the overwrite, which erases the profile before any difficulty is
        // chosen.
        GameHost.Press(GameHost.Top<PopupTextPanel>, GuiIds.PopupText_Button1);
        Assert.True(GameHost.Until(() => !File.Exists(Profile)), "profile erased");
        GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyCasual);
        // Choosing a difficulty updates the hint label to that mode's localised hint.
        Assert.Equal(GameHost.Do(() => App.sLocale.GetText("TEXT_DIFFICULTYMENU_CASUAL_HINT")),
            GameHost.Do(() => App.sDifficultyMenuPanel.Find((int)Components.Index.DifficultyHint).Label));
        GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyOK);
        Assert.True(GameHost.Until(() => InLevel("Hub"), 1800), "in Hub");
        // The preferences file stores key and value separated by whitespace, as in
        // "Preferences.DifficultyMode Casual".
        Assert.Matches(@"Preferences\.DifficultyMode\s+Casual", File.ReadAllText(Preferences));
        // The multiplier in player state must equal the scripted Casual value, so choosing the
        // mode also applies its numbers.
        Assert.Equal(GameHost.Do(() => TTScript.Get("Difficulty.Casual.ReceiveDamageMultiplier").Real), GameHost.Do(() => App.sPlayerState.ReceiveDamageMultiplier));
        GameHost.ToMainMenu();
        // This is set back to Normal because the mode lives in shared player state that outlives
        // the test.
        GameHost.Do(() => App.sPlayerState.DifficultyMode = PlayerState.DifficultyModes.Normal);
        DeleteProfile();
    }

    [Fact]
    public void OptionsDifficultyChangesTheModeAndItsMultipliersAfterPermaDeathIsConfirmed()
    {
        // Difficulty.* comes with the game defaults, which the first level of a game loads.
        GameHost.ToMainMenu();
        DeleteProfile();
        // The test stays in the menus and never enters a level, so the defaults are loaded by hand
        // for the TTScript lookups below.
        GameHost.Do(() => App.sGlobalParser.Load("/Application/Settings/GameDefaults.cfg"));
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_Options);
        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Difficulty);
        GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyPermaDeath);
        Assert.Equal(GameHost.Do(() => App.sLocale.GetText("TEXT_DIFFICULTYMENU_PERMADEATH_HINT")),
            GameHost.Do(() => App.sDifficultyMenuPanel.Find((int)Components.Index.DifficultyHint).Label));
        GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyBack);
        // Back with PermaDeath selected raises a confirmation popup, and the mode only changes
        // once PopupOK is pressed.
        GameHost.Press(GameHost.Top<PopupTextPanel>, (int)Components.Index.PopupOK);
        Assert.True(GameHost.Until(() => App.sOptionsMenuPanel.IsActive() && !App.sOptionsMenuPanel.Disabled));
        Assert.Equal(PlayerState.DifficultyModes.PermaDeath, GameHost.Do(() => App.sPlayerState.DifficultyMode));
        Assert.Equal(GameHost.Do(() => TTScript.Get("Difficulty.PermaDeath.ReceiveDamageMultiplier").Real), GameHost.Do(() => App.sPlayerState.ReceiveDamageMultiplier));

        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Difficulty);
        // Choosing Normal raises no popup: Back alone applies it and returns to the options menu.
        GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyNormal);
        GameHost.Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyBack);
        Assert.True(GameHost.Until(() => App.sOptionsMenuPanel.IsActive() && !App.sOptionsMenuPanel.Disabled));
        Assert.Equal(PlayerState.DifficultyModes.Normal, GameHost.Do(() => App.sPlayerState.DifficultyMode));
        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Back);
        GameHost.ToMainMenu();
    }

    [Fact]
    public void AudioSlidersSetTheVolumesAtOnce()
    {
        GameHost.ToMainMenu();
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_Options);
        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Audio);
        Assert.True(GameHost.Until(() => App.sAudioMenuPanel.IsActive() && !App.sAudioMenuPanel.Disabled));
        // The starting volumes are kept so the sliders can be dragged back to them at the end.
        float sound = GameHost.Do(() => App.sPlayerState.MasterVolume), music = GameHost.Do(() => App.sPlayerState.MusicMasterVolume);
        // The drag starts away from its target, so the value must come from where the touch lifts.
        Drag(App.sAudioMenuPanel, (int)AudioEnums.Buttons.SoundVolume, 0.9f, 0.25f);
        Drag(App.sAudioMenuPanel, (int)AudioEnums.Buttons.MusicVolume, 0.1f, 0.75f);
        // Player state and sound manager are both checked to three decimal places, so the volume
        // is applied at once rather than on leaving the menu.
        Assert.Equal(0.25f, GameHost.Do(() => App.sPlayerState.MasterVolume), 3);
        Assert.Equal(0.25f, GameHost.Do(() => App.sSoundManager.MasterVolume), 3);
        Assert.Equal(0.75f, GameHost.Do(() => App.sPlayerState.MusicMasterVolume), 3);
        Assert.Equal(0.75f, GameHost.Do(() => App.sSoundManager.MusicMasterVolume), 3);
        // The saved volumes are used directly as slider fractions, which holds because the checks
        // above found volume equal to the fraction lifted at.
        Drag(App.sAudioMenuPanel, (int)AudioEnums.Buttons.SoundVolume, 0.5f, sound);
        Drag(App.sAudioMenuPanel, (int)AudioEnums.Buttons.MusicVolume, 0.5f, music);
        GameHost.Press(() => App.sAudioMenuPanel, (int)AudioEnums.Buttons.Back);
        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Back);
        GameHost.ToMainMenu();
    }

    [Fact]
    public void ControlsBackSetsTheControlModeAndShipControlSystem()
    {
        GameHost.ToMainMenu();
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_Options);
        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Controls);
        GameHost.Press(() => App.sControlsMenuPanel, (int)ControlsEnums.Buttons.VirtualPadSmall);
        GameHost.Press(() => App.sControlsMenuPanel, (int)ControlsEnums.Buttons.Back);
        Assert.Equal(PlayerState.ControlModes.VirtualPadSmall, GameHost.Do(() => App.sPlayerState.ControlMode));
        // The small virtual pad mode maps to the VirtualPad control system, with its size taken
        // from the scripted value.
        Assert.Equal(PlayerState.ControlSystems.VirtualPad, GameHost.Do(() => App.sPlayerState.ControlSystem));
        Assert.Equal(GameHost.Do(() => TTScript.Get("System.Control.VirtualPad.Small.Size").Real), GameHost.Do(() => App.sPlayerState.VirtualPadSize));

        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Controls);
        GameHost.Press(() => App.sControlsMenuPanel, (int)ControlsEnums.Buttons.Touch);
        GameHost.Press(() => App.sControlsMenuPanel, (int)ControlsEnums.Buttons.Back);
        // Touch mode maps to the Mouse control system.
        Assert.Equal(PlayerState.ControlSystems.Mouse, GameHost.Do(() => App.sPlayerState.ControlSystem));
        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Back);
        GameHost.ToMainMenu();
    }

    [Fact]
    public void CreditsScrollAndBackReturnsToTheMainMenu()
    {
        GameHost.ToMainMenu();
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_Credits);
        // The scroll position is private, so it is read through reflection on each check.
        FieldInfo position = typeof(GuiTextScroll).GetField("m_ScrollPosition", BindingFlags.NonPublic | BindingFlags.Instance);
        GuiTextScroll text = GameHost.Do(() => App.sCreditsMenuPanel.Find((int)CreditsEnums.Buttons.Credits) as GuiTextScroll);
        float start = GameHost.Do(() => (float)position.GetValue(text));
        GameHost.Frames(30);
        // After 30 frames the position must have moved past where it started.
        Assert.True(GameHost.Do(() => (float)position.GetValue(text)) > start, "scrolled");
        GameHost.Press(() => App.sCreditsMenuPanel, (int)CreditsEnums.Buttons.Back);
        GameHost.ToMainMenu();
    }

    [Fact]
    public void HelpIsDisabledWithNoTutorialSeen()
    {
        GameHost.ToMainMenu();
        // Clearing the seen tutorials and showing the menu again makes Help reassess whether it
        // has anything to show.
        GameHost.Do(() => { App.sPlayerState.TutorialsBin.Clear(); App.sMainMenuPanel.Show(); });
        GameHost.ToMainMenu();
        Assert.True(GameHost.Do(() => App.sMainMenuPanel.Find(GuiIds.MainMenu_Tutorials).Disabled));
    }

    [Fact]
    public void HelpBrowsesTheSeenTutorials()
    {
        GameHost.ToMainMenu();
        GameHost.Do(() =>
        {
            App.sPlayerState.AddTutorialBin("TEXT_TUTORIAL_FILTERS_FORMAT");
            App.sPlayerState.AddTutorialBin("TEXT_TUTORIAL_MOVE_FORMAT");
            App.sMainMenuPanel.Show();
        });
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_Tutorials);
        // Tutorials are listed in the order they were added, so the filters entry is first and the
        // move entry follows it.
        Assert.True(GameHost.Until(() => TutorialTitle() == App.sLocale.GetText("TEXT_TUTORIAL_FILTERS_TITLE")), "first");
        GameHost.Press(GameHost.Top<TutorialHistory>, (int)GuiDefinitions.Defs.GUI_ID_BUTTON_GENERIC_NEXT);
        Assert.True(GameHost.Until(() => TutorialTitle() == App.sLocale.GetText("TEXT_TUTORIAL_MOVE_TITLE")), "next");
        GameHost.Press(GameHost.Top<TutorialHistory>, (int)GuiDefinitions.Defs.GUI_ID_BUTTON_GENERIC_PREVIOUS);
        Assert.True(GameHost.Until(() => TutorialTitle() == App.sLocale.GetText("TEXT_TUTORIAL_FILTERS_TITLE")), "previous");
        GameHost.Press(GameHost.Top<TutorialHistory>, GuiIds.PopupText_Button1);
        GameHost.ToMainMenu();
        // Both the history and its formatted popup must be gone before the seen list is cleared
        // for later tests.
        Assert.True(GameHost.Until(() => GameHost.Top<TutorialHistory>() == null && GameHost.Top<PopupTextFmtPanel>() == null));
        GameHost.Do(() => App.sPlayerState.TutorialsBin.Clear());
    }

    static string TutorialTitle()
    {
        PopupTextFmtPanel popup = GameHost.Top<PopupTextFmtPanel>();
        // Null when no formatted popup is on top, so Until keeps waiting instead of failing on a
        // missing panel.
        return popup == null ? null : popup.Find(93).Label;
    }

    [Fact]
    public void OptionsBackWritesPreferencesThatLoadingReadsBack()
    {
        GameHost.ToMainMenu();
        // Deleting first ensures the file read below was written by leaving the options menu.
        File.Delete(Preferences);
        float volume = GameHost.Do(() => App.sPlayerState.MasterVolume);
        // Values are set directly in player state, and Options then Back is what writes them out.
        GameHost.Do(() => { App.sPlayerState.MasterVolume = 0.5f; App.sPlayerState.ControlMode = PlayerState.ControlModes.VirtualPad; });
        GameHost.Press(() => App.sMainMenuPanel, GuiIds.MainMenu_Options);
        GameHost.Press(() => App.sOptionsMenuPanel, GuiIds.OptionsMenu_Back);
        GameHost.ToMainMenu();
        string text = File.ReadAllText(Preferences);
        Assert.Matches(@"Preferences\.MasterVolume\s+0\.5", text);
        Assert.Matches(@"Preferences\.ControlMode\s+VirtualPad", text);

        // The values are overwritten first, so only LoadPreferences can bring back 0.5 and the
        // virtual pad.
        GameHost.Do(() => { App.sPlayerState.MasterVolume = 1.0f; App.sPlayerState.ControlMode = PlayerState.ControlModes.Touch; App.sPlayerState.LoadPreferences(); });
        Assert.Equal(0.5f, GameHost.Do(() => App.sPlayerState.MasterVolume));
        // The control system is checked rather than the mode, so loading must also derive the
        // system from the stored mode.
        Assert.Equal(PlayerState.ControlSystems.VirtualPad, GameHost.Do(() => App.sPlayerState.ControlSystem));
        // Put the volume and Touch mode back, and let UpdateControlMode apply the mode again for
        // later tests.
        GameHost.Do(() => { App.sPlayerState.MasterVolume = volume; App.sPlayerState.ControlMode = PlayerState.ControlModes.Touch; App.sPlayerState.UpdateControlMode(); });
    }
}
