/*
 * A full-screen panel that lists story, data-canister and log entries, or artifact descriptions,
 * in one scroll view chosen by the mode passed to Create. Each entry is turned into a row markup
 * string that the scroll view converts into controls. Show and Hide only start a fade and a slide.
 * Update follows the fade value each frame, re-enables input once the fade in ends, and once the
 * fade out ends it destroys the panel. When auto-pause is set, the game stays paused and the panel
 * stays alive until the music fade has also finished. Only then does it unpause, and it enters the
 * docking state if the dock button was pressed.
 */
using ZalsaLix;
using System;
using System.Collections.Generic;
using System.Text;
using Tuna;
using D = GuiDefinitions.Defs;

/// <summary>
/// Historylog which is shown when the player wants to read information that has been collected in the story process.
/// </summary>
public class HistoryLog : GuiPanel
{
    /// <summary>
    /// Selects the title text and the data source that Create builds. The three artifact modes
    /// differ only in which list of artifact names they read.
    /// </summary>
    public enum Modes
    {
        Story,
        DataCannisters,
        Log,
        Artifacts,
        CollectedArtifacts,
        EquippedArtifacts,
    }

    public bool AutoPause
    {
        set 
        {
            m_AutoPause = value;
        }
    }

    public bool RenderAsPopup
    {
        set 
        {
            m_RenderAsPopup = value;
        }
    }

    /// <summary>
    /// Starting capacity of the shared StringBuilder used by the text-scroll overload of
    /// ProcessLog.
    /// </summary>
    private const int MAX_BUFFER = 1024;

    /// <summary>
    /// Drives both the panel alpha and the slide offset in Update over 0.75 seconds, easing out on
    /// fade in and easing in on fade out.
    /// </summary>
    private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    
    private Modes m_Mode;
    private bool m_AutoPause;
    private bool m_RenderAsPopup;
    /// <summary>
    /// Set by the dock button and read once in Update after the fade out completes, so docking
    /// starts only after the panel is gone.
    /// </summary>
    private bool m_DockPlayer;

    public HistoryLog()
        : base(16)
    {
    }

    //----------------------------------------------------------------------

    public override void Update(float time)
    {
        base.Update(time);
        m_Fade.Update(time);

        // Alpha runs from 0 to 1 and is reused below as the horizontal slide offset.
        Alpha = m_Fade.Alpha();

        GuiScrollView scrollview = Find((int)D.GUI_ID_VIEW_HISTORY_LOG) as GuiScrollView;

        /* Move backgorund out of the screen
         * If done elseways the animation overlaps with the popup animation */
        Rect.X = Alpha - 1;

        if (scrollview != null)
        {
            scrollview.Alpha = Alpha;
            // Centres the view and shifts it by the same offset as the background: with a width of
            // 0.8 it sits at 0.1 when fully shown and at -0.9 when hidden.
            scrollview.Rect.X = (1 - scrollview.Rect.Width) / 2 + (Alpha - 1);
        }

        if (m_Fade.IsComplete())
        {
            if (m_Fade.IsFadingIn())
            {
                // Input stays blocked until the fade in ends, because Hide and construction leave
                // the panel disabled.
                Disabled = false;
                if (scrollview != null)
                {
                    scrollview.Disabled = false;
                }

            }
            else if (m_Fade.IsFadingOut())
            {
                if(m_AutoPause && App.sGame != null)
                {
                    // Returning early keeps the fade complete, so this check repeats every frame
                    // until the music has faded.
                    if (!App.sSoundManager.IsFadeOutComplete())
                    {
                        // Don't destroy panel yet as music is still fading out, and the panel should move up 
                        // during this time.
                        return;
                    }
                }

                // Deactivating and destroying come before the unpause, so the paused game never
                // runs with this panel still active.
                Active = false;
                Destroy();

                if (m_AutoPause && App.sGame != null)
                {
                    App.sGame.UnpauseGame();
                }

                if(m_DockPlayer)
                {
                    App.sStateManager.Set(StateManager.StateID.PlayerDocking, true);
                    // Cleared so that docking is requested only once.
                    m_DockPlayer = false;
                }
            }
        }
    }

    //----------------------------------------------------------------------

    public override void Render(GuiComponent parent)
    {
        if (m_RenderAsPopup)
        {
            App.sDrawing.SetLayer(Drawing.Layers.Popup);
            App.sDrawing.SetLayerOverride(true);
        }
        App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);

        
        if (m_RenderAsPopup)
        {
                // In popup mode the soft highlight is drawn before the children, so it sits under
                // them. Otherwise it is drawn after base.Render below.
                App.sDrawing.RectColLR((int)ResourceManager.Textures.UISoftCircle, Rect.Position + new Vector2(0.4f, 0.05f), 0.8f, 0.1f,
                                        new Color(1, 1, 1, 0.5f * Alpha), new Color(1, 1, 1, 0.0f));

        }
        base.Render(parent);

        if (!m_RenderAsPopup)
        {
            App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
            App.sDrawing.RectColLR((int)ResourceManager.Textures.UISoftCircle, Rect.Position + new Vector2(0.4f, 0.05f), 0.8f, 0.1f,
                                            new Color(1, 1, 1, 0.5f * Alpha), new Color(1, 1, 1, 0.0f));
        }
        
        if (m_RenderAsPopup)
        {
            // Restores the normal layer handling that was switched on at the start of this method
            // for popup mode.
            App.sDrawing.SetLayerOverride(false);
        }
    }

    //----------------------------------------------------------------------

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        if (Disabled)
        {
            // Hide sets Disabled, so clicks during the fade out are ignored and cannot trigger
            // Hide twice.
            return false;
        }
        
		// Child components get the message first. Only an unhandled button press falls through to
		// the ids below.
		if (base.OnMessage(msg, x, y, value))
        {
            return true;
        }

        if (msg == GuiSystem.MessageType.ButtonPressed)
        {
            int id = (int)value;
            switch (id)
            {
                case (int)D.GUI_ID_BUTTON_GENERIC_OK:
                    Hide();
                    return true;
                case (int)D.GUI_ID_BUTTON_HISTORYLOG_ACTION:
                    Hide();
                    // Hide is called first. The dock request is only recorded here and is carried
                    // out by Update once the fade out completes.
                    m_DockPlayer = true;
                    return true;
            }
        }

        return false;
    }

    //----------------------------------------------------------------------

    public void Create(Modes mode)
    {
        TTSetting setting = TTScript.Get("MenuManager.Defaults");
        TTSetting historylog = TTScript.Get("MenuManager.HistoryLog");

        float btn_width = setting.Get("MenuButtonWidth").Real;
        float btn_height = setting.Get("MenuButtonHeight").Real;

        float faa_button = setting.Get("MenuButtonFontSize").Real;
        float faa_title = setting.Get("TitleFontSize").Real;

        float view_width = historylog.Get("ViewWidth").Real;
        float view_height = historylog.Get("ViewHeight").Real;

        // Covers the whole screen in normalised coordinates. Update later moves X between -1 and 0
        // to slide it.
        Rect = new GuiRect(0, 0, 1, 1);

        m_Mode = mode;

        App.sGuiSystem.Add(this);
        // Added to the GUI system inactive. Show must be called to activate it and start the fade.
        Active = false;
        Visible = true;

        float ratio = App.sDisplaySettings.AspectRatio();

        GuiText guit;

        /* title */
        Vector2 pos = new Vector2(0.02f, 0);
        guit = AddComponent("GuiText", (int)D.GUI_ID_TEXT_HISTORYLOG_TITLE, true) as GuiText;
        guit.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f, false);
        switch (m_Mode)
        {
            case Modes.Story:
                guit.Label = App.sLocale.GetText("TEXT_HISTORYLOG_TITLE_STORY");
                break;
            case Modes.DataCannisters:
                guit.Label = App.sLocale.GetText("TEXT_HISTORYLOG_TITLE_DATACANNISTERS");
                break;
            case Modes.Log:
                guit.Label = App.sLocale.GetText("TEXT_HISTORYLOG_TITLE_LOG");
                break;
            case Modes.Artifacts:
                guit.Label = App.sLocale.GetText("TEXT_HISTORYLOG_TITLE_ARTIFACTS");
                break;
            case Modes.CollectedArtifacts:
                guit.Label = App.sLocale.GetText("TEXT_HISTORYLOG_TITLE_COLLECTEDARTIFACTS");
                break;
            case Modes.EquippedArtifacts:
                guit.Label = App.sLocale.GetText("TEXT_HISTORYLOG_TITLE_EQUIPPEDARTIFACTS");
                break;
        }
        guit.LabelSize = faa_title;
        guit.Colour = Color.white;
        guit.Justify = GuiJustify.Left | GuiJustify.Middle;


        GuiScrollView guis;
        // All modes build the same centred view 0.12 below the top with the scripted size, and
        // give it the same id so that Update and Hide can find it.
        if (m_Mode == Modes.Story)
        {
            pos = Vector2.zero;
            pos.x = (1 - view_width) / 2;
            pos.y = 0.12f;

            guis = AddComponent("GuiScrollView", (int)D.GUI_ID_VIEW_HISTORY_LOG, true) as GuiScrollView;
            guis.Rect = new GuiRect(pos.x, pos.y, view_width, view_height, false);
            guis.HasBorder = true;
            guis.HasBackground = true;
            guis.HasScrollPosition = true;

            // process bin data
            ProcessLog(guis, App.sPlayerState.StoryBin);
        }

        if (m_Mode == Modes.DataCannisters)
        {
            pos = Vector2.zero;
            pos.x = (1 - view_width) / 2;
            pos.y = 0.12f;

            guis = AddComponent("GuiScrollView", (int)D.GUI_ID_VIEW_HISTORY_LOG, true) as GuiScrollView;
            guis.Rect = new GuiRect(pos.x, pos.y, view_width, view_height, false);

            guis.HasBorder = true;
            guis.HasBackground = true;
            guis.HasScrollPosition = true;

            // process bin data
            ProcessLog(guis, App.sPlayerState.DataCannisters, true);
        }

        if (m_Mode == Modes.Log)
        {
            pos = Vector2.zero;
            pos.x = (1 - view_width) / 2;
            pos.y = 0.12f;

            guis = AddComponent("GuiScrollView", (int)D.GUI_ID_VIEW_HISTORY_LOG, true) as GuiScrollView;
            guis.Rect = new GuiRect(pos.x, pos.y, view_width, view_height, false);

            guis.HasBorder = true;
            guis.HasBackground = true;
            guis.HasScrollPosition = true;

            // process bin data
            ProcessLog(guis, App.sPlayerState.LogBin);
        }

        if (m_Mode == Modes.Artifacts)
        {
            TTSetting artifact = TTScript.Get("MenuManager.Artifact");
            float faa_artifact = artifact.Get("ListFontSize").Real;
            float artifact_spritescale = artifact.Get("SpriteScale").Real;

            pos = Vector2.zero;
            pos.x = (1 - view_width) / 2;
            pos.y = 0.12f;

            guis = AddComponent("GuiScrollView", (int)D.GUI_ID_VIEW_HISTORY_LOG, true) as GuiScrollView;
            guis.Rect = new GuiRect(pos.x, pos.y, view_width, view_height, false);

            guis.HasBorder = true;
            guis.HasBackground = true;
            guis.HasScrollPosition = true;

            // Reads the player's collected artifact names, while CollectedArtifacts reads the HUD
            // manager's list.
            ProcessArtifactLog(guis, App.sPlayerState.mCollectedArtifactNames, faa_artifact, artifact_spritescale);
        }

        if (m_Mode == Modes.CollectedArtifacts)
        {
            TTSetting artifact = TTScript.Get("MenuManager.Artifact");
            float faa_artifact = artifact.Get("ListFontSize").Real;
            float artifact_spritescale = artifact.Get("SpriteScale").Real;

            pos = Vector2.zero;
            pos.x = (1 - view_width) / 2;
            pos.y = 0.12f;

            guis = AddComponent("GuiScrollView", (int)D.GUI_ID_VIEW_HISTORY_LOG, true) as GuiScrollView;
            guis.Rect = new GuiRect(pos.x, pos.y, view_width, view_height, false);

            guis.HasBorder = true;
            guis.HasBackground = true;
            guis.HasScrollPosition = true;

            ProcessArtifactLog(guis, App.sHudManager.CollectedArtifacts, faa_artifact, artifact_spritescale);
        }

        if (m_Mode == Modes.EquippedArtifacts)
        {
            TTSetting artifact = TTScript.Get("MenuManager.Artifact");
            float faa_artifact = artifact.Get("ListFontSize").Real;
            float artifact_spritescale = artifact.Get("SpriteScale").Real;

            pos = Vector2.zero;
            pos.x = (1 - view_width) / 2;
            pos.y = 0.12f;

            guis = AddComponent("GuiScrollView", (int)D.GUI_ID_VIEW_HISTORY_LOG, true) as GuiScrollView;
            guis.Rect = new GuiRect(pos.x, pos.y, view_width, view_height, false);

            guis.HasBorder = true;
            guis.HasBackground = true;
            guis.HasScrollPosition = true;

            ProcessArtifactLog(guis, App.sPlayerState.mEquippedArtifactNames, faa_artifact, artifact_spritescale);
        }

        /* back button */
        pos.x = 0.5f;
        pos.y = 0.92f;
        GuiButton guib = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_GENERIC_OK, true) as GuiButton;
        // Width is divided by the aspect ratio so that the button keeps its shape on wider
        // displays.
        guib.Rect = new GuiRect(pos.x, pos.y, btn_width / ratio, btn_height, true);
        guib.Label = App.sLocale.GetText("TEXT_GENERIC_OK");
        guib.LabelSize = faa_button;

        // Add dock-to button if on artifact mode.
        if (mode == Modes.CollectedArtifacts)
        {
            // While at least one artifact is collected and none is equipped, OK is disabled, which
            // leaves the dock button as the way out.
            if ((App.sPlayerState.mCollectedArtifactNames.Count >= 1) &&
                 (App.sPlayerState.mEquippedArtifactNames.Count == 0))
            {
                guib.Disabled = true;
            }

            pos.x = 0.82f;
            pos.y = 0.92f;
            // The dock button sits to the right of OK. Pressing it hides the panel and flags
            // docking.
            guib = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_HISTORYLOG_ACTION, true) as GuiButton;
            guib.Rect = new GuiRect(pos.x, pos.y, btn_width / ratio, btn_height, true);
            guib.Label = App.sLocale.GetText("TEXT_HISTORYLOG_DOCK");
            guib.LabelSize = faa_button;

        }

    }

    //----------------------------------------------------------------------

    public override void Destroy()
    {
        base.Destroy();
        // Marks the panel for removal from the GUI system after base cleanup.
        Remove = true;
    }

    //----------------------------------------------------------------------

    public void Show()
    {
        m_Fade.FadeIn();
        Animation.In();
        Active = true;

        if (m_AutoPause && App.sGame != null)
        {
            App.sGame.PauseGame();
            // Pauses only when auto-pause is set and a game exists. Hide and Update check the same
            // pair of conditions, so pause and unpause stay matched.
            App.sGuiBGFade.FadeIn();
        }

        // Applies the starting alpha and position at once, so the panel does not show one frame at
        // its old position.
        Update(0);
    }

    //----------------------------------------------------------------------

    public void Hide()
    {
        m_Fade.FadeOut();
        Animation.Out();

        if (m_AutoPause && App.sGame != null)
        {
            // Fade out music.
            App.sSoundManager.FadeOut();

            // Get rid of background.
            App.sGuiBGFade.FadeOut();
        }

        Disabled = true;

        GuiScrollView guis = Find((int)D.GUI_ID_VIEW_HISTORY_LOG) as GuiScrollView;
        if (guis != null)
        {
            // Disables the view as well as the panel, so scrolling stops during the fade out.
            // Update re-enables both after a fade in.
            guis.Disabled = true;
        }
    }

    /// <summary>
    /// Builds one markup string of rows from localisation keys and gives it to the scroll view.
    /// Each row is either text across 12 columns or an image in 3 columns beside text in 9.
    /// </summary>
    public void ProcessLog(GuiScrollView scrollview, List<string> log, bool isdatacans = false)
    {
        string str = ""; // line in the log

        /* get scaler */
        float fontscale = 1.0f;

        foreach (string log_str in log)
        {
            string bin_str;
            bin_str = App.sLocale.GetText(log_str);
            // Removes the two-character sequence of a backslash followed by r, not a
            // carriage-return character.
            bin_str = bin_str.Replace("\\r", "");
            if (isdatacans)
            {
                Attributes.Types att = Attributes.Types.None;

                // Pick the attribute type from the first letters of the text.
                if (!string.IsNullOrEmpty(bin_str))
                {
                    // Text starting with E maps to Energy. Text starting with S maps to Strength
                    // when the next letter is t, otherwise to Speed. Anything else keeps None.
                    switch (bin_str[0])
                    {
                        case 'E':
                        case 'e':
                            att = Attributes.Types.Energy;
                            break;
                        case 'S':
                        case 's':
                            {
                                if (bin_str.Length > 1 &&
                                    (bin_str[1] == 't' ||
                                        bin_str[1] == 'T'
                                    )
                                )
                                {
                                    att = Attributes.Types.Strength;
                                }
                                else
                                {
                                    att = Attributes.Types.Speed;
                                }
                                break;
                            }
                    }
                }

                string atts = Enum.GetName(typeof(Attributes.Types), att);

                // For example, Energy gives the key TEXT_DATACANNISTER_ENERGY_IMAGE. The body key
                // is built from the upper-cased localised entry text.
                string image = App.sLocale.GetText("TEXT_DATACANNISTER_" + atts.ToUpper() + "_IMAGE");
                string body = App.sLocale.GetText("TEXT_DATACANNISTER_" + bin_str.ToUpper() + "_BODY");
                // The image text and the body text are joined with a space and looked up once
                // more, so the result can begin with an IMAGE_ prefix that is handled below.
                bin_str = App.sLocale.GetText(image + " " + body);

                bin_str = bin_str.Replace("\\r", "");
            }

            float height = 0;
            string image_name = "";
            if (bin_str.StartsWith("IMAGE_", StringComparison.Ordinal))
            {
                int space_index;
                // Finds the first space, tab or newline. If there is none, space_index ends at the
                // string length.
                for (space_index = 0; space_index < bin_str.Length; space_index++)
                {
                    char letter = bin_str[space_index];
                    if (letter == ' ' || letter == '	' || letter == '\n')
                    {
                        break;
                    }
                }

                // get the image ID
                string image_id = bin_str.Substring(0, space_index);
                // remaining, if there is some remaining
                if (space_index + 1 < bin_str.Length)
                {
                    bin_str = bin_str.Substring(space_index + 1);
                }
                else
                {
                    bin_str = "";
                }
                // Strips the six-character IMAGE_ prefix. For example, "IMAGE_FOO some text" gives
                // image_name FOO and leaves "some text" as the body.
                image_name = image_id.Substring(6);

                /* calculate height for formatter, height is three line heights */
                float ratio = App.sDisplaySettings.AspectRatio();
                // calc a max line height
                float ref_nbr, line_height;
                App.sDrawing.MeasureText(" ", fontscale, out ref_nbr, out line_height);
                // measure a line height, take three of them and divide by ratio to compensate stretching on different displays
                height = (3f * line_height) / ratio;
                /* done */
            }

            if (bin_str.Length > 0)
            {
                float width = Column12.GetColumnsWidth(12) * scrollview.Rect.Width;
                if (height > 0)
                {
                    width = Column12.GetColumnsWidth(9) * scrollview.Rect.Width;
                }

                TextFormatter helper = new TextFormatter(ResourceManager.sFonts);

                helper.SetText(
                    bin_str,
                    width,
                    fontscale,
                    true,
                    TextFormatter.Justify.Left,
                    TextFormatter.Anchor.Left | TextFormatter.Anchor.Top);

                float aspect, line_height;
                App.sDrawing.MeasureText(" ", fontscale, out aspect, out line_height);
                float conv = 1 / line_height;
                // Because conv is 1/line_height, this equals ceil(lines × 100 × line_height). For
                // example, 2 lines with a line height of 0.04 give a span of 8.
                int row_span = (int)TTMathf.Ceil(helper.NumberOfLines() * 100f / conv);

                if (height > 0)
                {
                    // Image rows are at least 30 high so that the picture fits even with short
                    // text.
                    if (row_span < 30)
                    {
                        str += " | height30.0 span3 IMAGE_" + image_name + " | span9 left top \"" + bin_str + "\"";
                    }
                    else
                    {
                        str += " | height" +
                        row_span + ".0" +
                        " span3 IMAGE_" + image_name +
                        " | span9 left top" +
                        " \"" + bin_str + "\"";
                    }
                }
                else
                {
                    str += " | height" +
                        row_span + ".0" +
                        " span12 left top" +
                        " \"" + bin_str + "\"";
                }

            }
        }

        /* calc position of controls & set scrollview height */
        {
            // The scroll view turns the markup into controls and returns the total content height,
            // which becomes its scroll limit.
            float maxheight = scrollview.Columns12ToControls(str, false, fontscale, scrollview.Rect.Width, 0.025f);
            scrollview.MaxHeight = maxheight;
            // Scrolls to the bottom so the newest entries are visible first.
            scrollview.ScrollToBottom();
        }
    }

    //----------------------------------------------------------------------

    public void ProcessLog(GuiTextScroll textscroll, List<string> log)
    {
        // The builder is static and shared, so it is cleared on each call. This overload is not
        // safe to run from two threads at once.
        s_Builder.Clear();
        bool first = true;
        foreach (string bin_str in log)
        {
            string str = App.sLocale.GetText(bin_str);

            if (!first)
            {
                // Puts a blank line between entries. There is no separator before the first entry
                // or after the last.
                s_Builder.AppendLine().AppendLine().Append(str);
            }
            else
            {
                s_Builder.Append(str);
                first = false;
            }
        }

        textscroll.SetText(s_Builder.ToString(), TextFormatter.Justify.Left | TextFormatter.Justify.Top);
    }

    // Use StringBuilder to reduce generation of GC allocs
    static private StringBuilder s_Builder = new StringBuilder(MAX_BUFFER);

    //----------------------------------------------------------------------

    /// <summary>
    /// Creates special artifact info panel.
    /// </summary>
    public void ProcessArtifactLog(GuiScrollView scrollview, List<string> log, float fontscale = 1.0f, float spritescale = 0.025f)
    {
        // Each artifact becomes one row with its sprite in 3 columns and its name and long info
        // text in 9 columns, vertically centred.
        string str = ""; // line in the log

        for (int i = 0; i < log.Count; i++)
        {
            // Get artifact.
            Artifact artifact;
            App.sArtifactManager.GetArtifact(log[i], out artifact);

            // Load mob
            Mob mob;
            App.sMobPrototypeManager.GetPrototype("Artifact" + artifact.mName, out mob, true);

            // A direct cast, so a prototype that is not an ArtifactMob throws here.
            ArtifactMob artifactMob = (ArtifactMob)mob;

            // Get sprite.
            string sprite = artifactMob.SpriteCaptured != null ? artifactMob.SpriteCaptured : artifactMob.Sprite;

            // Get artifact info.
            string info = App.sLocale.GetText("TEXT_ARTIFACTINFO_LONG_" + artifact.mName.ToUpper());

            // The name and info are joined by a literal backslash-n sequence, not a newline
            // character.
            string bin_str = App.sLocale.GetText("TEXT_ARTIFACT_" + artifact.mName.ToUpper()) + "\\n" + info;

            if (bin_str.Length > 0)
            {
                float width = Column12.GetColumnsWidth(9) * scrollview.Rect.Width;

                TextFormatter helper = new TextFormatter(ResourceManager.sFonts);

                helper.SetText(
                    bin_str,
                    width,
                    fontscale,
                    true,
                    TextFormatter.Justify.Left,
                    TextFormatter.Anchor.Left | TextFormatter.Anchor.Top);

                float aspect, line_height;
                App.sDrawing.MeasureText(" ", fontscale, out aspect, out line_height);
                float conv = 1 / line_height;
                int row_span = (int)TTMathf.Ceil(helper.NumberOfLines() * 100f / conv);

                float row_span_3 = 0;
                SpriteDef def = null;
                SpriteInstance instance = null;

                App.sSpriteManager.GetSpriteDef(sprite, out def);
                // A temporary instance is built with Team1 colours and unit attributes, only so
                // that its clip radius can size the row.
                instance = def.CreateSpriteInstance();
                Team team = Team.GetTeam("Team1");
                Attributes attributes = new Attributes(1, 1, 1);
                def.ProcessSpriteInstance(instance, attributes, team.mColours);
                row_span_3 = instance.mClipRadius;
                // The 1.3 factor gives the sprite room beyond its clip radius.
                row_span_3 *= 1.3f;

                // calc smallest amount of hight(row_span) that will
                // need for the text and image to be contained
                float r = TTMathf.Ceil(TTMathf.Max(
                    row_span,
                    row_span_3 * spritescale * App.sResourceManager.mSpriteToDisplayScaler * 100f));

                // For example, a clip radius of 10 with a sprite scale of 0.025 and a display
                // scaler of 1 gives ceil(max(8, 32.5)) = 33, so the row is written as height33.0.
                str += " | height" +
                r + ".0" +
                " span3 SPRITE_" + sprite +
                " | span9 left middle" +
                " \"" + bin_str + "\"";
            }
        }

        /* calc position of controls & set scrollview height */
        {
            // Unlike ProcessLog, this does not scroll to the bottom, so the list opens at its
            // first artifact.
            float maxheight = scrollview.Columns12ToControls(str, false, fontscale, scrollview.Rect.Width, spritescale);
            scrollview.MaxHeight = maxheight;
        }


    }
}
