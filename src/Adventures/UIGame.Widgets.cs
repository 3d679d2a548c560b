/*
 * Builds the scene's whole debug overlay in one pass. It creates every panel and control, stores
 * each in a field of the class, and gives each widget a Name equal to its field name. It then
 * attaches eight panels to the scene's RootWidget and each control to its panel, and styles the
 * controls with colors, fonts and, for icon buttons, background images. Positions and sizes are
 * not set here: the method ends by calling SetWidgetLayout with the requested orientation and then
 * UpdateLanguage, so both run only after every field holds an attached widget. No text, items,
 * checked state or event handler is assigned anywhere in this method.
 */
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;

namespace Adventures
{
    public partial class UIGame : Scene {
        /// <summary>
        /// Until this method runs, the widget fields hold no instances, so it must run before any
        /// code reads them. The orientation argument is only handed on to SetWidgetLayout at the
        /// end. A second call would build a fresh set of widgets and append eight more panels to
        /// RootWidget, because the earlier panels are never removed here.
        /// </summary>
        private void InitializeWidget(LayoutOrientation orientation) {
            // The HUD panel is created first and later added first to RootWidget, so every other
            // panel is stacked after it. No child widget is attached to panelHud in this method.
            panelHud = new Panel ();
            panelHud.Name = "panelHud";
            // panelGeneral receives the largest set of run-time toggles: popup lists, plain
            // buttons, check boxes, captions and text fields, all created in the block that
            // follows. Setting Name to the field's own name keeps the widget tree's names
            // identical to the fields, so a lookup by Name and a field reference reach the same
            // object.
            panelGeneral = new Panel ();
            panelGeneral.Name = "panelGeneral";
            // generalSpeed and generalUpdateMode are popup lists. No list items are added in this
            // method, so both stay empty until other code fills them.
            generalSpeed = new PopupList ();
            generalSpeed.Name = "generalSpeed";
            generalUpdateMode = new PopupList ();
            generalUpdateMode.Name = "generalUpdateMode";
            // generalRespawnPlayer is a plain text button. Its caption and click handling are not
            // set in this method, only its text color and font further down.
            generalRespawnPlayer = new Button ();
            generalRespawnPlayer.Name = "generalRespawnPlayer";
            generalPlayerPath = new PopupList ();
            generalPlayerPath.Name = "generalPlayerPath";
            // Captions and check boxes are created interleaved, in exactly the order they are
            // later appended to panelGeneral. Keeping the two sequences in step makes it easy to
            // check that each new widget is also attached and styled.
            Label_1 = new Label ();
            Label_1.Name = "Label_1";
            // None of the check boxes in this method is given a Checked value, color or font. Each
            // keeps the toolkit's default, so any starting state has to be applied after this
            // method returns.
            generalPlayerInvulnerable = new CheckBox ();
            generalPlayerInvulnerable.Name = "generalPlayerInvulnerable";
            Label_2 = new Label ();
            Label_2.Name = "Label_2";
            generalPeacetime = new CheckBox ();
            generalPeacetime.Name = "generalPeacetime";
            generalRenderEnabled = new CheckBox ();
            generalRenderEnabled.Name = "generalRenderEnabled";
            // generalColumn1, and generalColumn2 and generalColumn3 further down, are ordinary
            // Label widgets. Below they get exactly the same 14-point bold white style as the
            // numbered labels, so in this method they differ from them only by field and Name.
            generalColumn1 = new Label ();
            generalColumn1.Name = "generalColumn1";
            generalFlora = new CheckBox ();
            generalFlora.Name = "generalFlora";
            Label_4 = new Label ();
            Label_4.Name = "Label_4";
            generalEntities = new CheckBox ();
            generalEntities.Name = "generalEntities";
            Label_5 = new Label ();
            Label_5.Name = "Label_5";
            generalVehicles = new CheckBox ();
            generalVehicles.Name = "generalVehicles";
            Label_6 = new Label ();
            Label_6.Name = "Label_6";
            generalSteerings = new CheckBox ();
            generalSteerings.Name = "generalSteerings";
            Label_7 = new Label ();
            Label_7.Name = "Label_7";
            generalExplosives = new CheckBox ();
            generalExplosives.Name = "generalExplosives";
            Label_8 = new Label ();
            Label_8.Name = "Label_8";
            generalArtifacts = new CheckBox ();
            generalArtifacts.Name = "generalArtifacts";
            Label_9 = new Label ();
            Label_9.Name = "Label_9";
            // Label_9 and Label_10 are created back to back and then attached back to back. This
            // keeps the same creation-equals-attachment order that the rest of the block follows.
            Label_10 = new Label ();
            Label_10.Name = "Label_10";
            generalEnemies = new CheckBox ();
            generalEnemies.Name = "generalEnemies";
            generalPlayer = new CheckBox ();
            generalPlayer.Name = "generalPlayer";
            generalColumn2 = new Label ();
            generalColumn2.Name = "generalColumn2";
            Label_12 = new Label ();
            Label_12.Name = "Label_12";
            generalColonies = new CheckBox ();
            generalColonies.Name = "generalColonies";
            generalClipRegions = new CheckBox ();
            generalClipRegions.Name = "generalClipRegions";
            Label_13 = new Label ();
            Label_13.Name = "Label_13";
            Label_14 = new Label ();
            Label_14.Name = "Label_14";
            generalCollisionRegions = new CheckBox ();
            generalCollisionRegions.Name = "generalCollisionRegions";
            generalTouchRegions = new CheckBox ();
            generalTouchRegions.Name = "generalTouchRegions";
            Label_15 = new Label ();
            Label_15.Name = "Label_15";
            Label_16 = new Label ();
            Label_16.Name = "Label_16";
            generalDrawMetrics = new CheckBox ();
            generalDrawMetrics.Name = "generalDrawMetrics";
            generalMarkersOnly = new CheckBox ();
            generalMarkersOnly.Name = "generalMarkersOnly";
            Label_17 = new Label ();
            Label_17.Name = "Label_17";
            Label_18 = new Label ();
            Label_18.Name = "Label_18";
            generalVortices = new CheckBox ();
            generalVortices.Name = "generalVortices";
            // CheckBox_17 to CheckBox_20 and CheckBox_28 are created, named and attached like the
            // named check boxes. Their field names stand as they are, and nothing else about them
            // is configured here.
            CheckBox_17 = new CheckBox ();
            CheckBox_17.Name = "CheckBox_17";
            generalColumn3 = new Label ();
            generalColumn3.Name = "generalColumn3";
            Label_20 = new Label ();
            Label_20.Name = "Label_20";
            CheckBox_18 = new CheckBox ();
            CheckBox_18.Name = "CheckBox_18";
            CheckBox_19 = new CheckBox ();
            CheckBox_19.Name = "CheckBox_19";
            Label_21 = new Label ();
            Label_21.Name = "Label_21";
            Label_22 = new Label ();
            Label_22.Name = "Label_22";
            CheckBox_20 = new CheckBox ();
            CheckBox_20.Name = "CheckBox_20";
            // generalUnlockAllLevels is treated like every other check box here: it is created,
            // named and attached, with its default state left unchanged.
            generalUnlockAllLevels = new CheckBox ();
            generalUnlockAllLevels.Name = "generalUnlockAllLevels";
            Label_29 = new Label ();
            Label_29.Name = "Label_29";
            Label_30 = new Label ();
            Label_30.Name = "Label_30";
            CheckBox_28 = new CheckBox ();
            CheckBox_28.Name = "CheckBox_28";
            // generalPlayerLevel is the fourth popup list on panelGeneral. It later gets the same
            // white 20-point list styling as generalSpeed.
            generalPlayerLevel = new PopupList ();
            generalPlayerLevel.Name = "generalPlayerLevel";
            generalDebugPlayer = new CheckBox ();
            generalDebugPlayer.Name = "generalDebugPlayer";
            Label_3 = new Label ();
            Label_3.Name = "Label_3";
            // generalKillPlayer is the second plain text button on panelGeneral, after
            // generalRespawnPlayer. Both are styled identically below.
            generalKillPlayer = new Button ();
            generalKillPlayer.Name = "generalKillPlayer";
            Label_11 = new Label ();
            Label_11.Name = "Label_11";
            // The four EditableText fields on panelGeneral are generalPadSensitivity,
            // generalPadDeadZone, generalEdgeControlWidth and generalEdgeControlHeight. This
            // method neither fills nor parses them, so converting their text to numbers and range
            // checks are left to whatever code reads them.
            generalPadSensitivity = new EditableText ();
            generalPadSensitivity.Name = "generalPadSensitivity";
            Label_19 = new Label ();
            Label_19.Name = "Label_19";
            generalPadDeadZone = new EditableText ();
            generalPadDeadZone.Name = "generalPadDeadZone";
            Label_23 = new Label ();
            Label_23.Name = "Label_23";
            Label_24 = new Label ();
            Label_24.Name = "Label_24";
            generalEdgeControlWidth = new EditableText ();
            generalEdgeControlWidth.Name = "generalEdgeControlWidth";
            generalEdgeControlHeight = new EditableText ();
            generalEdgeControlHeight.Name = "generalEdgeControlHeight";
            // panelArtifacts holds three popup lists and six plain buttons. All nine are appended
            // in creation order further down.
            panelArtifacts = new Panel ();
            panelArtifacts.Name = "panelArtifacts";
            // artifactsList, artifactsCollected and artifactsEquipped are three separate popup
            // lists. All start without items, since none are added here.
            artifactsList = new PopupList ();
            artifactsList.Name = "artifactsList";
            artifactsGive = new Button ();
            artifactsGive.Name = "artifactsGive";
            artifactsEquip = new Button ();
            artifactsEquip.Name = "artifactsEquip";
            artifactsUnequip = new Button ();
            artifactsUnequip.Name = "artifactsUnequip";
            artifactsCollected = new PopupList ();
            artifactsCollected.Name = "artifactsCollected";
            artifactsEquipped = new PopupList ();
            artifactsEquipped.Name = "artifactsEquipped";
            artifactsUse = new Button ();
            artifactsUse.Name = "artifactsUse";
            artifactsReset = new Button ();
            artifactsReset.Name = "artifactsReset";
            artifactsRemove = new Button ();
            artifactsRemove.Name = "artifactsRemove";
            // panelConfig holds twenty-three controls: eight popup lists, one text field and
            // fourteen buttons. Five of those buttons, configLog1 to configLog5, are icon buttons
            // and are styled differently from the rest.
            panelConfig = new Panel ();
            panelConfig.Name = "panelConfig";
            // configSetting1 to configSetting5 are five popup lists that are created, attached and
            // styled in the same way.
            configSetting1 = new PopupList ();
            configSetting1.Name = "configSetting1";
            configSetting2 = new PopupList ();
            configSetting2.Name = "configSetting2";
            configSetting3 = new PopupList ();
            configSetting3.Name = "configSetting3";
            configSetting4 = new PopupList ();
            configSetting4.Name = "configSetting4";
            configSetting5 = new PopupList ();
            configSetting5.Name = "configSetting5";
            // configSettingValue is the only text field on panelConfig.
            configSettingValue = new EditableText ();
            configSettingValue.Name = "configSettingValue";
            configRebuildFlora = new Button ();
            configRebuildFlora.Name = "configRebuildFlora";
            configRebuildLevel = new Button ();
            configRebuildLevel.Name = "configRebuildLevel";
            configRestartLevel = new Button ();
            configRestartLevel.Name = "configRestartLevel";
            // The five log buttons are created one after another here and are given identical
            // image settings further down.
            configLog1 = new Button ();
            configLog1.Name = "configLog1";
            configLog2 = new Button ();
            configLog2.Name = "configLog2";
            configLog3 = new Button ();
            configLog3.Name = "configLog3";
            configLog4 = new Button ();
            configLog4.Name = "configLog4";
            configLog5 = new Button ();
            configLog5.Name = "configLog5";
            configClearEnemies = new Button ();
            configClearEnemies.Name = "configClearEnemies";
            configClearFlora = new Button ();
            configClearFlora.Name = "configClearFlora";
            configSelectLevel = new PopupList ();
            configSelectLevel.Name = "configSelectLevel";
            configInput = new PopupList ();
            configInput.Name = "configInput";
            configInputCommand = new PopupList ();
            configInputCommand.Name = "configInputCommand";
            configRebuildSprites = new Button ();
            configRebuildSprites.Name = "configRebuildSprites";
            configRebuildPlayer = new Button ();
            configRebuildPlayer.Name = "configRebuildPlayer";
            configSaveGame = new Button ();
            configSaveGame.Name = "configSaveGame";
            configLoadGame = new Button ();
            configLoadGame.Name = "configLoadGame";
            // panelConsole is created and attached but gets no children in this method. Anything
            // it displays must be added to it by other code.
            panelConsole = new Panel ();
            panelConsole.Name = "panelConsole";
            // panelShader receives three popup lists, one text field, one icon button and one
            // check box.
            panelShader = new Panel ();
            panelShader.Name = "panelShader";
            shaderEffect = new PopupList ();
            shaderEffect.Name = "shaderEffect";
            shaderMode = new PopupList ();
            shaderMode.Name = "shaderMode";
            shaderSetting = new PopupList ();
            shaderSetting.Name = "shaderSetting";
            shaderValue = new EditableText ();
            shaderValue.Name = "shaderValue";
            shaderLog = new Button ();
            shaderLog.Name = "shaderLog";
            shaderDisplayDistanceField = new CheckBox ();
            shaderDisplayDistanceField.Name = "shaderDisplayDistanceField";
            // panelTexture receives two popup lists, one text field, one icon button, one plain
            // button and two check boxes.
            panelTexture = new Panel ();
            panelTexture.Name = "panelTexture";
            textureTexture = new PopupList ();
            textureTexture.Name = "textureTexture";
            textureSetting = new PopupList ();
            textureSetting.Name = "textureSetting";
            textureValue = new EditableText ();
            textureValue.Name = "textureValue";
            textureLog = new Button ();
            textureLog.Name = "textureLog";
            textureDisplay = new CheckBox ();
            textureDisplay.Name = "textureDisplay";
            textureRebuildTextures = new Button ();
            textureRebuildTextures.Name = "textureRebuildTextures";
            textureHighlightAlpha = new CheckBox ();
            textureHighlightAlpha.Name = "textureHighlightAlpha";
            // panelDev receives a text field, a popup list and three icon buttons, devPromptNext,
            // devPromptPrev and devPromptExecute.
            panelDev = new Panel ();
            panelDev.Name = "panelDev";
            devPrompt = new EditableText ();
            devPrompt.Name = "devPrompt";
            devPromptNext = new Button ();
            devPromptNext.Name = "devPromptNext";
            devPromptPrev = new Button ();
            devPromptPrev.Name = "devPromptPrev";
            devMenu = new PopupList ();
            devMenu.Name = "devMenu";
            devPromptExecute = new Button ();
            devPromptExecute.Name = "devPromptExecute";
            // Panels are appended to RootWidget in a fixed order: HUD, General, Artifacts, Config,
            // Console, Shader, Texture, Dev. AddChildLast appends to the end of the child list,
            // and in this toolkit later children are drawn over earlier ones. Reordering these
            // calls therefore changes which panel appears on top where panels overlap.
            this.RootWidget.AddChildLast (panelHud);
            this.RootWidget.AddChildLast (panelGeneral);
            this.RootWidget.AddChildLast (panelArtifacts);
            this.RootWidget.AddChildLast (panelConfig);
            this.RootWidget.AddChildLast (panelConsole);
            this.RootWidget.AddChildLast (panelShader);
            this.RootWidget.AddChildLast (panelTexture);
            this.RootWidget.AddChildLast (panelDev);
            // UIColor takes red, green, blue and alpha, each from 0 to 1. With alpha 0 the grey
            // values have no visible effect, so the HUD panel draws no background. Clip = true
            // keeps its children's drawing inside the panel's own bounds.
            panelHud.BackgroundColor = new UIColor (0.6f, 0.6f, 0.6f, 0.0f);
            panelHud.Clip = true;
            // panelGeneral is the only panel given a visible background: black at alpha 0.4.
            // Whatever lies behind it still shows through at sixty percent while the controls stay
            // readable. Every other panel here uses alpha 0.
            panelGeneral.BackgroundColor = new UIColor (0.0f, 0.0f, 0.0f, 0.4f);
            panelGeneral.Clip = true;
            // Children are appended in the same order they were created, and that order is also
            // their draw order inside panelGeneral. All of them must be attached before
            // SetWidgetLayout runs at the end, which places them.
            panelGeneral.AddChildLast (generalSpeed);
            panelGeneral.AddChildLast (generalUpdateMode);
            panelGeneral.AddChildLast (generalRespawnPlayer);
            panelGeneral.AddChildLast (generalPlayerPath);
            panelGeneral.AddChildLast (Label_1);
            panelGeneral.AddChildLast (generalPlayerInvulnerable);
            panelGeneral.AddChildLast (Label_2);
            panelGeneral.AddChildLast (generalPeacetime);
            panelGeneral.AddChildLast (generalRenderEnabled);
            panelGeneral.AddChildLast (generalColumn1);
            panelGeneral.AddChildLast (generalFlora);
            panelGeneral.AddChildLast (Label_4);
            panelGeneral.AddChildLast (generalEntities);
            panelGeneral.AddChildLast (Label_5);
            panelGeneral.AddChildLast (generalVehicles);
            panelGeneral.AddChildLast (Label_6);
            panelGeneral.AddChildLast (generalSteerings);
            panelGeneral.AddChildLast (Label_7);
            panelGeneral.AddChildLast (generalExplosives);
            panelGeneral.AddChildLast (Label_8);
            panelGeneral.AddChildLast (generalArtifacts);
            panelGeneral.AddChildLast (Label_9);
            panelGeneral.AddChildLast (Label_10);
            panelGeneral.AddChildLast (generalEnemies);
            panelGeneral.AddChildLast (generalPlayer);
            panelGeneral.AddChildLast (generalColumn2);
            panelGeneral.AddChildLast (Label_12);
            panelGeneral.AddChildLast (generalColonies);
            panelGeneral.AddChildLast (generalClipRegions);
            panelGeneral.AddChildLast (Label_13);
            panelGeneral.AddChildLast (Label_14);
            panelGeneral.AddChildLast (generalCollisionRegions);
            panelGeneral.AddChildLast (generalTouchRegions);
            panelGeneral.AddChildLast (Label_15);
            panelGeneral.AddChildLast (Label_16);
            panelGeneral.AddChildLast (generalDrawMetrics);
            panelGeneral.AddChildLast (generalMarkersOnly);
            panelGeneral.AddChildLast (Label_17);
            panelGeneral.AddChildLast (Label_18);
            panelGeneral.AddChildLast (generalVortices);
            // CheckBox_17 is attached between generalVortices and generalColumn3. This matches
            // where it was created.
            panelGeneral.AddChildLast (CheckBox_17);
            panelGeneral.AddChildLast (generalColumn3);
            panelGeneral.AddChildLast (Label_20);
            panelGeneral.AddChildLast (CheckBox_18);
            panelGeneral.AddChildLast (CheckBox_19);
            panelGeneral.AddChildLast (Label_21);
            panelGeneral.AddChildLast (Label_22);
            panelGeneral.AddChildLast (CheckBox_20);
            // generalUnlockAllLevels and CheckBox_28 are attached among the captions, exactly as
            // in the creation sequence.
            panelGeneral.AddChildLast (generalUnlockAllLevels);
            panelGeneral.AddChildLast (Label_29);
            panelGeneral.AddChildLast (Label_30);
            panelGeneral.AddChildLast (CheckBox_28);
            panelGeneral.AddChildLast (generalPlayerLevel);
            panelGeneral.AddChildLast (generalDebugPlayer);
            panelGeneral.AddChildLast (Label_3);
            panelGeneral.AddChildLast (generalKillPlayer);
            panelGeneral.AddChildLast (Label_11);
            // The pad and edge-control text fields are attached last on panelGeneral, each after
            // the caption created just before it.
            panelGeneral.AddChildLast (generalPadSensitivity);
            panelGeneral.AddChildLast (Label_19);
            panelGeneral.AddChildLast (generalPadDeadZone);
            panelGeneral.AddChildLast (Label_23);
            panelGeneral.AddChildLast (Label_24);
            panelGeneral.AddChildLast (generalEdgeControlWidth);
            panelGeneral.AddChildLast (generalEdgeControlHeight);
            // A PopupList takes three text styles: TextColor and Font for the closed control,
            // ListItemTextColor and ListItemFont for entries of the opened list, and
            // ListTitleTextColor and ListTitleFont for the list's title. Here all three are white,
            // 20-point regular. TextTrimming.None turns off trimming of text that does not fit.
            generalSpeed.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalSpeed.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalSpeed.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalSpeed.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalSpeed.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalSpeed.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalSpeed.TextTrimming = TextTrimming.None;
            // generalUpdateMode copies generalSpeed's style exactly. Every popup list in this
            // method uses this same seven-property block.
            generalUpdateMode.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalUpdateMode.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalUpdateMode.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalUpdateMode.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalUpdateMode.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalUpdateMode.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalUpdateMode.TextTrimming = TextTrimming.None;
            // Buttons take their font through TextFont rather than Font. Plain buttons here get
            // white 20-point regular text on the toolkit's default button style, because their
            // Style is never changed.
            generalRespawnPlayer.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalRespawnPlayer.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalPlayerPath.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalPlayerPath.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalPlayerPath.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalPlayerPath.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalPlayerPath.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalPlayerPath.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalPlayerPath.TextTrimming = TextTrimming.None;
            // Captions use 14-point bold white text, smaller than the 20-point popup lists and
            // buttons. LineBreak.Character lets a long caption wrap at any character instead of
            // only at word boundaries.
            Label_1.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_1.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_1.LineBreak = LineBreak.Character;
            Label_2.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_2.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_2.LineBreak = LineBreak.Character;
            generalColumn1.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalColumn1.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            generalColumn1.LineBreak = LineBreak.Character;
            Label_4.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_4.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_4.LineBreak = LineBreak.Character;
            Label_5.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_5.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_5.LineBreak = LineBreak.Character;
            Label_6.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_6.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_6.LineBreak = LineBreak.Character;
            Label_7.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_7.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_7.LineBreak = LineBreak.Character;
            Label_8.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_8.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_8.LineBreak = LineBreak.Character;
            Label_9.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_9.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_9.LineBreak = LineBreak.Character;
            Label_10.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_10.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_10.LineBreak = LineBreak.Character;
            // The column headings get exactly the same three settings as the numbered captions, so
            // in this method nothing visual sets them apart.
            generalColumn2.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalColumn2.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            generalColumn2.LineBreak = LineBreak.Character;
            Label_12.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_12.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_12.LineBreak = LineBreak.Character;
            Label_13.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_13.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_13.LineBreak = LineBreak.Character;
            Label_14.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_14.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_14.LineBreak = LineBreak.Character;
            Label_15.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_15.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_15.LineBreak = LineBreak.Character;
            Label_16.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_16.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_16.LineBreak = LineBreak.Character;
            Label_17.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_17.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_17.LineBreak = LineBreak.Character;
            Label_18.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_18.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_18.LineBreak = LineBreak.Character;
            generalColumn3.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalColumn3.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            generalColumn3.LineBreak = LineBreak.Character;
            // Label_20, Label_21 and Label_22 follow the same caption style. Only labels get
            // LineBreak among the panelGeneral controls apart from the four EditableText fields
            // below.
            Label_20.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_20.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_20.LineBreak = LineBreak.Character;
            Label_21.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_21.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_21.LineBreak = LineBreak.Character;
            Label_22.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_22.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_22.LineBreak = LineBreak.Character;
            Label_29.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_29.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_29.LineBreak = LineBreak.Character;
            Label_30.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_30.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_30.LineBreak = LineBreak.Character;
            // generalPlayerLevel is styled in the middle of the captions. Its block is identical
            // to generalSpeed's.
            generalPlayerLevel.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalPlayerLevel.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalPlayerLevel.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalPlayerLevel.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalPlayerLevel.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalPlayerLevel.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            generalPlayerLevel.TextTrimming = TextTrimming.None;
            Label_3.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_3.Font = new UIFont (FontAlias.System, 14, FontStyle.Bold);
            Label_3.LineBreak = LineBreak.Character;
            // generalKillPlayer gets the same white 20-point text as generalRespawnPlayer.
            generalKillPlayer.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalKillPlayer.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            // From Label_11 on, the pad and edge-control rows use 16-point regular text for both
            // captions and EditableText fields. Captions and entry fields in this group therefore
            // share one size, between the 14-point captions and the 20-point lists.
            Label_11.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_11.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            Label_11.LineBreak = LineBreak.Character;
            // These four panelGeneral text fields set color, font and LineBreak but not
            // TextTrimming. The text fields on the other panels (configSettingValue, shaderValue,
            // textureValue and devPrompt) additionally set TextTrimming.None.
            generalPadSensitivity.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalPadSensitivity.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            generalPadSensitivity.LineBreak = LineBreak.Character;
            Label_19.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_19.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            Label_19.LineBreak = LineBreak.Character;
            generalPadDeadZone.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalPadDeadZone.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            generalPadDeadZone.LineBreak = LineBreak.Character;
            Label_23.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_23.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            Label_23.LineBreak = LineBreak.Character;
            Label_24.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            Label_24.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            Label_24.LineBreak = LineBreak.Character;
            generalEdgeControlWidth.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalEdgeControlWidth.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            generalEdgeControlWidth.LineBreak = LineBreak.Character;
            generalEdgeControlHeight.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            generalEdgeControlHeight.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            generalEdgeControlHeight.LineBreak = LineBreak.Character;
            // panelArtifacts has a fully transparent background (alpha 0) and clips its children
            // to its bounds, like most panels here.
            panelArtifacts.BackgroundColor = new UIColor (0.6f, 0.6f, 0.6f, 0.0f);
            panelArtifacts.Clip = true;
            // The artifact controls are appended in creation order: the three popup lists are
            // interleaved with the six buttons rather than grouped.
            panelArtifacts.AddChildLast (artifactsList);
            panelArtifacts.AddChildLast (artifactsGive);
            panelArtifacts.AddChildLast (artifactsEquip);
            panelArtifacts.AddChildLast (artifactsUnequip);
            panelArtifacts.AddChildLast (artifactsCollected);
            panelArtifacts.AddChildLast (artifactsEquipped);
            panelArtifacts.AddChildLast (artifactsUse);
            panelArtifacts.AddChildLast (artifactsReset);
            panelArtifacts.AddChildLast (artifactsRemove);
            // All three artifact popup lists receive the same white 20-point style as the
            // panelGeneral lists.
            artifactsList.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsList.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsList.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsList.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsList.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsList.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsList.TextTrimming = TextTrimming.None;
            // The six artifact buttons are plain text buttons with white 20-point text.
            artifactsGive.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsGive.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsEquip.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsEquip.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsUnequip.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsUnequip.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsCollected.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsCollected.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsCollected.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsCollected.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsCollected.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsCollected.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsCollected.TextTrimming = TextTrimming.None;
            artifactsEquipped.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsEquipped.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsEquipped.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsEquipped.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsEquipped.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsEquipped.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsEquipped.TextTrimming = TextTrimming.None;
            artifactsUse.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsUse.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsReset.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsReset.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            artifactsRemove.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            artifactsRemove.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            // panelConfig likewise has a transparent background and clipping.
            panelConfig.BackgroundColor = new UIColor (0.6f, 0.6f, 0.6f, 0.0f);
            panelConfig.Clip = true;
            // All twenty-three config controls are appended in creation order before any of them
            // is styled. Attaching and styling can happen in either order, since layout only runs
            // at the end.
            panelConfig.AddChildLast (configSetting1);
            panelConfig.AddChildLast (configSetting2);
            panelConfig.AddChildLast (configSetting3);
            panelConfig.AddChildLast (configSetting4);
            panelConfig.AddChildLast (configSetting5);
            panelConfig.AddChildLast (configSettingValue);
            panelConfig.AddChildLast (configRebuildFlora);
            panelConfig.AddChildLast (configRebuildLevel);
            panelConfig.AddChildLast (configRestartLevel);
            panelConfig.AddChildLast (configLog1);
            panelConfig.AddChildLast (configLog2);
            panelConfig.AddChildLast (configLog3);
            panelConfig.AddChildLast (configLog4);
            panelConfig.AddChildLast (configLog5);
            panelConfig.AddChildLast (configClearEnemies);
            panelConfig.AddChildLast (configClearFlora);
            panelConfig.AddChildLast (configSelectLevel);
            panelConfig.AddChildLast (configInput);
            panelConfig.AddChildLast (configInputCommand);
            panelConfig.AddChildLast (configRebuildSprites);
            panelConfig.AddChildLast (configRebuildPlayer);
            panelConfig.AddChildLast (configSaveGame);
            panelConfig.AddChildLast (configLoadGame);
            // The five configSetting lists each receive the identical white 20-point popup style.
            configSetting1.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting1.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting1.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting1.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting1.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting1.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting1.TextTrimming = TextTrimming.None;
            configSetting2.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting2.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting2.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting2.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting2.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting2.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting2.TextTrimming = TextTrimming.None;
            configSetting3.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting3.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting3.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting3.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting3.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting3.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting3.TextTrimming = TextTrimming.None;
            configSetting4.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting4.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting4.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting4.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting4.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting4.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting4.TextTrimming = TextTrimming.None;
            configSetting5.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting5.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting5.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting5.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting5.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSetting5.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSetting5.TextTrimming = TextTrimming.None;
            // configSettingValue is 16-point white text with trimming off and character wrapping,
            // the same setup as the other value fields on the shader, texture and dev panels.
            configSettingValue.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSettingValue.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            configSettingValue.TextTrimming = TextTrimming.None;
            configSettingValue.LineBreak = LineBreak.Character;
            // configRebuildFlora, configRebuildLevel and configRestartLevel are plain white
            // 20-point text buttons.
            configRebuildFlora.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configRebuildFlora.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configRebuildLevel.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configRebuildLevel.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configRestartLevel.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configRestartLevel.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            // Icon buttons use black 25-point text, larger than the 20-point plain buttons.
            // Setting Style to ButtonStyle.Custom makes the button draw the images in CustomImage
            // instead of the stock button look.
            configLog1.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            configLog1.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            configLog1.Style = ButtonStyle.Custom;
            // Only BackgroundNormalImage is given; the pressed and disabled images are null. A
            // NinePatchMargin of 0,0,0,0 keeps no fixed border, so the whole image is scaled as
            // one piece to the button's size. The path must name an image packaged under
            // /Application.
            configLog1.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugOutput.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // configLog2 repeats configLog1's setup, including a new CustomButtonImageSettings and
            // ImageAsset for the same file rather than sharing one instance.
            configLog2.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            configLog2.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            configLog2.Style = ButtonStyle.Custom;
            configLog2.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugOutput.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // configLog3 uses the same image file and the same black 25-point text.
            configLog3.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            configLog3.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            configLog3.Style = ButtonStyle.Custom;
            configLog3.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugOutput.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // configLog4 is set up identically to the other log buttons.
            configLog4.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            configLog4.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            configLog4.Style = ButtonStyle.Custom;
            configLog4.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugOutput.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // configLog5 is the last of the five log buttons; all five differ only by field and
            // Name.
            configLog5.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            configLog5.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            configLog5.Style = ButtonStyle.Custom;
            configLog5.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugOutput.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // configClearEnemies and configClearFlora go back to the plain white 20-point text
            // style.
            configClearEnemies.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configClearEnemies.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configClearFlora.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configClearFlora.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            // configSelectLevel, configInput and configInputCommand receive the standard popup
            // style, with no items added here.
            configSelectLevel.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSelectLevel.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSelectLevel.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSelectLevel.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSelectLevel.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSelectLevel.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSelectLevel.TextTrimming = TextTrimming.None;
            configInput.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configInput.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configInput.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configInput.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configInput.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configInput.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configInput.TextTrimming = TextTrimming.None;
            configInputCommand.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configInputCommand.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configInputCommand.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configInputCommand.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configInputCommand.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configInputCommand.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configInputCommand.TextTrimming = TextTrimming.None;
            // The rebuild, save and load buttons end panelConfig's styling. All four are plain
            // white 20-point text buttons.
            configRebuildSprites.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configRebuildSprites.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configRebuildPlayer.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configRebuildPlayer.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configSaveGame.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configSaveGame.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            configLoadGame.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            configLoadGame.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            // panelConsole's background is black instead of the grey used elsewhere. With alpha 0
            // it looks the same: fully transparent.
            panelConsole.BackgroundColor = new UIColor (0.0f, 0.0f, 0.0f, 0.0f);
            panelConsole.Clip = true;
            // panelShader has a transparent background and clipping. Its six children are appended
            // in creation order.
            panelShader.BackgroundColor = new UIColor (0.6f, 0.6f, 0.6f, 0.0f);
            panelShader.Clip = true;
            panelShader.AddChildLast (shaderEffect);
            panelShader.AddChildLast (shaderMode);
            panelShader.AddChildLast (shaderSetting);
            panelShader.AddChildLast (shaderValue);
            panelShader.AddChildLast (shaderLog);
            panelShader.AddChildLast (shaderDisplayDistanceField);
            // shaderEffect, shaderMode and shaderSetting share the standard popup style.
            shaderEffect.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderEffect.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderEffect.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderEffect.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderEffect.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderEffect.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderEffect.TextTrimming = TextTrimming.None;
            shaderMode.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderMode.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderMode.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderMode.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderMode.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderMode.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderMode.TextTrimming = TextTrimming.None;
            shaderSetting.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderSetting.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderSetting.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderSetting.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderSetting.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderSetting.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            shaderSetting.TextTrimming = TextTrimming.None;
            // shaderValue uses the value-field style: 16-point, no trimming, character wrapping.
            shaderValue.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            shaderValue.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            shaderValue.TextTrimming = TextTrimming.None;
            shaderValue.LineBreak = LineBreak.Character;
            // shaderLog is an icon button configured exactly like the config log buttons, with its
            // own ImageAsset for the same file. shaderDisplayDistanceField, like every check box
            // here, gets no styling.
            shaderLog.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            shaderLog.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            shaderLog.Style = ButtonStyle.Custom;
            shaderLog.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugOutput.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // panelTexture follows the same pattern: transparent, clipped, children appended in
            // creation order.
            panelTexture.BackgroundColor = new UIColor (0.6f, 0.6f, 0.6f, 0.0f);
            panelTexture.Clip = true;
            panelTexture.AddChildLast (textureTexture);
            panelTexture.AddChildLast (textureSetting);
            panelTexture.AddChildLast (textureValue);
            panelTexture.AddChildLast (textureLog);
            panelTexture.AddChildLast (textureDisplay);
            panelTexture.AddChildLast (textureRebuildTextures);
            panelTexture.AddChildLast (textureHighlightAlpha);
            // textureTexture and textureSetting receive the standard popup style.
            textureTexture.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            textureTexture.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            textureTexture.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            textureTexture.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            textureTexture.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            textureTexture.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            textureTexture.TextTrimming = TextTrimming.None;
            textureSetting.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            textureSetting.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            textureSetting.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            textureSetting.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            textureSetting.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            textureSetting.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            textureSetting.TextTrimming = TextTrimming.None;
            // textureValue uses the same value-field style as shaderValue and configSettingValue.
            textureValue.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            textureValue.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            textureValue.TextTrimming = TextTrimming.None;
            textureValue.LineBreak = LineBreak.Character;
            // textureLog is another icon button using the same image file as the other log
            // buttons.
            textureLog.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            textureLog.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            textureLog.Style = ButtonStyle.Custom;
            textureLog.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugOutput.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // textureRebuildTextures is the only plain text button on panelTexture. Its two check
            // boxes, textureDisplay and textureHighlightAlpha, keep their defaults.
            textureRebuildTextures.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            textureRebuildTextures.TextFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            // panelDev is the last panel appended to RootWidget, so it is drawn after all the
            // others.
            panelDev.BackgroundColor = new UIColor (0.6f, 0.6f, 0.6f, 0.0f);
            panelDev.Clip = true;
            panelDev.AddChildLast (devPrompt);
            panelDev.AddChildLast (devPromptNext);
            panelDev.AddChildLast (devPromptPrev);
            panelDev.AddChildLast (devMenu);
            panelDev.AddChildLast (devPromptExecute);
            // devPrompt uses the value-field style: 16-point white text, trimming off, character
            // wrapping.
            devPrompt.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            devPrompt.Font = new UIFont (FontAlias.System, 16, FontStyle.Regular);
            devPrompt.TextTrimming = TextTrimming.None;
            devPrompt.LineBreak = LineBreak.Character;
            // devPromptNext is an icon button. It loads the same image file as the log buttons,
            // while devPromptPrev and devPromptExecute each load a different file.
            devPromptNext.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            devPromptNext.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            devPromptNext.Style = ButtonStyle.Custom;
            devPromptNext.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugOutput.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // devPromptPrev follows the same icon-button settings; only the image path differs.
            devPromptPrev.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            devPromptPrev.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            devPromptPrev.Style = ButtonStyle.Custom;
            devPromptPrev.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconDebugPrev.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // devMenu receives the standard popup style and starts with no items.
            devMenu.TextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            devMenu.Font = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            devMenu.ListItemTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            devMenu.ListItemFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            devMenu.ListTitleTextColor = new UIColor (1.0f, 1.0f, 1.0f, 1.0f);
            devMenu.ListTitleFont = new UIFont (FontAlias.System, 20, FontStyle.Regular);
            devMenu.TextTrimming = TextTrimming.None;
            // devPromptExecute is the last icon button and loads its own image file.
            devPromptExecute.TextColor = new UIColor (0.0f, 0.0f, 0.0f, 1.0f);
            devPromptExecute.TextFont = new UIFont (FontAlias.System, 25, FontStyle.Regular);
            devPromptExecute.Style = ButtonStyle.Custom;
            devPromptExecute.CustomImage = new CustomButtonImageSettings () {
				BackgroundNormalImage = new ImageAsset ("/Application/assets/resources/IconExecute.png"),
				BackgroundPressedImage = null,
				BackgroundDisabledImage = null,
				BackgroundNinePatchMargin = new NinePatchMargin (0, 0, 0, 0)
				};;
            // Layout runs only after every widget exists and is attached, because it positions and
            // sizes them. The orientation given to this method is passed straight through, so the
            // caller decides which layout is applied.
            this.SetWidgetLayout(orientation);
            // UpdateLanguage is the final step, after layout. No Text is assigned anywhere in this
            // method, so every caption a label or button shows is set by code that runs after
            // these widgets are constructed.
            this.UpdateLanguage();
        }
    }
}
