using D = GuiDefinitions.Defs;

// The names the panels use for panel and widget identifiers. Every value is taken from
// GuiDefinitions.Defs, so each identifier has one number; runs a panel lays out or treats as a
// radio group with LayoutControlsVertically or UpdateRadioGroup are contiguous there.

/// <summary>
/// Identifiers of the menu panels that address their widgets through Components.Index.
/// </summary>
public class Components
{
    public enum Index
    {
        LoadingMenus = (int)D.GUI_ID_PANEL_LOADING_MENUS,
        Difficulty = (int)D.GUI_ID_PANEL_DIFFICULTY_MENU,
        GameComplete = (int)D.GUI_ID_PANEL_GAMECOMPLETE_MENU,
        LoadingLevel = (int)D.GUI_ID_PANEL_LOADING_LEVEL,

        /// <summary>
        /// The buttons of PopupTextPanel, as its ButtonSelected reports them.
        /// </summary>
        PopupOK = (int)D.GUI_ID_BUTTON_GENERIC_OK,
        PopupCancel = (int)D.GUI_ID_BUTTON_GENERIC_CANCEL,

        DifficultyTitle = (int)D.GUI_ID_TEXT_DIFFICULTYMENU_TITLE,
        DifficultyBody = (int)D.GUI_ID_TEXT_DIFFICULTYMENU_BODY,
        DifficultyHint = (int)D.GUI_ID_TEXT_DIFFICULTYMENU_HINT,
        DifficultyCasual = (int)D.GUI_ID_BUTTON_DIFFICULTYMENU_CASUAL,
        DifficultyNormal = (int)D.GUI_ID_BUTTON_DIFFICULTYMENU_NORMAL,
        DifficultyPermaDeath = (int)D.GUI_ID_BUTTON_DIFFICULTYMENU_PERMADEATH,
        DifficultyBack = (int)D.GUI_ID_BUTTON_DIFFICULTYMENU_BACK,
        DifficultyOK = (int)D.GUI_ID_BUTTON_DIFFICULTYMENU_OK,

        GameCompleteTitle = (int)D.GUI_ID_TEXT_GAMECOMPLETEMENU_TITLE,
        GameCompleteCaption = (int)D.GUI_ID_TEXT_GAMECOMPLETEMENU_BODY,
        GameCompleteContinue = (int)D.GUI_ID_BUTTON_GAMECOMPLETEMENU_BACK,

        LoadingMenusTitle = (int)D.GUI_ID_TEXT_LOADINGMENUS_TITLE,
        LoadingMenusBody = (int)D.GUI_ID_TEXT_LOADINGMENUS_BODY,
        LoadingLevelTitle = (int)D.GUI_ID_TEXT_LOADINGLEVEL_TITLE,
        LoadingLevelBody = (int)D.GUI_ID_TEXT_LOADINGLEVEL_BODY,
    }
}

/// <summary>
/// Widget identifiers as plain ints, for panels that use them directly as case labels.
/// </summary>
public static class GuiIds
{
    public const int PopupText_Button1 = (int)D.GUI_ID_BUTTON_GENERIC_OK;
    public const int PopupText_Button2 = (int)D.GUI_ID_BUTTON_GENERIC_CANCEL;

    public const int MainMenu_DemoTitle = (int)D.GUI_ID_TEXT_MAINMENU_TITLE;
    public const int MainMenu_Copyright = (int)D.GUI_ID_TEXT_MAINMENU_COPYRIGHT;
    public const int MainMenu_Logo = (int)D.GUI_ID_IMAGE_MAINMENU_LOGO;
    public const int MainMenu_ContinueGame = (int)D.GUI_ID_BUTTON_MAINMENU_CONTINUE_GAME;
    public const int MainMenu_NewGame = (int)D.GUI_ID_BUTTON_MAINMENU_NEW_GAME;
    public const int MainMenu_Options = (int)D.GUI_ID_BUTTON_MAINMENU_OPTIONS;
    public const int MainMenu_Tutorials = (int)D.GUI_ID_BUTTON_MAINMENU_HELP;
    public const int MainMenu_Credits = (int)D.GUI_ID_BUTTON_MAINMENU_CREDITS;

    public const int ProgressMenu_Title = (int)D.GUI_ID_TEXT_PROGRESSMENU_TITLE;
    public const int ProgressMenu_Story = (int)D.GUI_ID_BUTTON_PROGRESSMENU_STORY;
    public const int ProgressMenu_Level = (int)D.GUI_ID_BUTTON_PROGRESSMENU_LEVEL;
    public const int ProgressMenu_DataCannisters = (int)D.GUI_ID_BUTTON_PROGRESSMENU_DATACANNISTERS;
    public const int ProgressMenu_Back = (int)D.GUI_ID_BUTTON_PROGRESSMENU_BACK;

    public const int OptionsMenu_Title = (int)D.GUI_ID_TEXT_OPTIONSMENU_TITLE;
    public const int OptionsMenu_Difficulty = (int)D.GUI_ID_BUTTON_OPTIONSMENU_DIFFICULTY;
    public const int OptionsMenu_Audio = (int)D.GUI_ID_BUTTON_OPTIONSMENU_AUDIO;
    public const int OptionsMenu_Controls = (int)D.GUI_ID_BUTTON_OPTIONSMENU_CONTROLS;
    public const int OptionsMenu_Back = (int)D.GUI_ID_BUTTON_OPTIONSMENU_BACK;
}

public class AudioEnums
{
    public enum Buttons
    {
        Title = (int)D.GUI_ID_TEXT_AUDIOMENU_TITLE,
        SoundVolume = (int)D.GUI_ID_SLIDER_AUDIOMENU_SOUNDVOLUME,
        MusicVolume = (int)D.GUI_ID_SLIDER_AUDIOMENU_MUSICVOLUME,
        Back = (int)D.GUI_ID_BUTTON_AUDIOMENU_BACK,
    }
}

public class ControlsEnums
{
    public enum Buttons
    {
        Title = (int)D.GUI_ID_TEXT_CONTROLSMENU_TITLE,
        Touch = (int)D.GUI_ID_BUTTON_CONTROLSMENU_TOUCH,
        VirtualPad = (int)D.GUI_ID_BUTTON_CONTROLSMENU_VIRTUALPAD,
        VirtualPadSmall = (int)D.GUI_ID_BUTTON_CONTROLSMENU_VIRTUALPADSMALL,
        Back = (int)D.GUI_ID_BUTTON_CONTROLSMENU_BACK,
    }
}

public class CreditsEnums
{
    public enum Buttons
    {
        Title = (int)D.GUI_ID_TEXT_CREDITSMENU_TITLE,
        Credits = (int)D.GUI_ID_TEXT_CREDITSMENU_BODY,
        Back = (int)D.GUI_ID_BUTTON_CREDITSMENU_BACK,
    }
}

/// <summary>
/// Identifiers of the level map panel and its buttons. Level cells take ButtonMapStart plus the
/// level index, up to ButtonMapEnd.
/// </summary>
public enum MessageId
{
    LevelMapPanel = (int)D.GUI_ID_PANEL_LEVEL_MAP,
    ButtonMapPlay = (int)D.GUI_ID_BUTTON_LEVELMAP_PLAY,
    ButtonMapBack = (int)D.GUI_ID_BUTTON_LEVELMAP_BACK,
    ButtonMapStart = (int)D.GUI_ID_BUTTON_LEVEL_START,
    ButtonMapEnd = (int)D.GUI_ID_BUTTON_LEVEL_END,
}

/// <summary>
/// Panel identifiers for the panels that pass their kind to the GuiPanel constructor.
/// </summary>
public static class BaseClassType
{
    public const int GuiPanel = (int)D.GUI_ID_PANEL_PAUSE_MENU;
    public const int Popup = (int)D.GUI_ID_PANEL_POPUP_TEXT;
}

/// <summary>
/// Starts of identifier ranges handed out at run time.
/// </summary>
public static class GuiIdentRanges
{
    /// <summary>
    /// Columns of a GuiColumnList take LIST_BEGIN plus their column number. It starts past the
    /// level button range, which comes last in GuiDefinitions.Defs.
    /// </summary>
    public const int LIST_BEGIN = (int)D.GUI_ID_BUTTON_LEVEL_END + 1;
}
