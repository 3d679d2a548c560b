/*
 * Holds the widgets and working state of a UI scene whose controls are grouped into panels for a
 * HUD and for general, artifact, config, console, shader, texture and dev controls. The
 * parameterless initializer builds those widgets by handing off to its orientation overload with
 * the horizontal layout. Alongside the widgets, the class keeps the current layout orientation, an
 * internal-change flag, a list of prompt strings with an index into it, and a string-keyed
 * dictionary of config history entries.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.UI;

namespace Adventures
{
	public partial class UIGame : Scene
	{
		Panel panelHud;
		Panel panelGeneral;
		PopupList generalSpeed;
		PopupList generalUpdateMode;
		Button generalRespawnPlayer;
		PopupList generalPlayerPath;
		Label Label_1;
		CheckBox generalPlayerInvulnerable;
		Label Label_2;
		CheckBox generalPeacetime;
		CheckBox generalRenderEnabled;
		Label generalColumn1;
		CheckBox generalFlora;
		Label Label_4;
		CheckBox generalEntities;
		Label Label_5;
		CheckBox generalVehicles;
		Label Label_6;
		CheckBox generalSteerings;
		Label Label_7;
		CheckBox generalExplosives;
		Label Label_8;
		CheckBox generalArtifacts;
		Label Label_9;
		Label Label_10;
		CheckBox generalEnemies;
		CheckBox generalPlayer;
		Label generalColumn2;
		Label Label_12;
		CheckBox generalColonies;
		CheckBox generalClipRegions;
		Label Label_13;
		Label Label_14;
		CheckBox generalCollisionRegions;
		CheckBox generalTouchRegions;
		Label Label_15;
		Label Label_16;
		CheckBox generalDrawMetrics;
		CheckBox generalMarkersOnly;
		Label Label_17;
		Label Label_18;
		CheckBox generalVortices;
		CheckBox CheckBox_17;
		Label generalColumn3;
		Label Label_20;
		CheckBox CheckBox_18;
		CheckBox CheckBox_19;
		Label Label_21;
		Label Label_22;
		CheckBox CheckBox_20;
		CheckBox generalUnlockAllLevels;
		Label Label_29;
		Label Label_30;
		CheckBox CheckBox_28;
		PopupList generalPlayerLevel;
		CheckBox generalDebugPlayer;
		Label Label_3;
		Button generalKillPlayer;
		Label Label_11;
		EditableText generalPadSensitivity;
		Label Label_19;
		EditableText generalPadDeadZone;
		Label Label_23;
		Label Label_24;
		EditableText generalEdgeControlWidth;
		EditableText generalEdgeControlHeight;
		Panel panelArtifacts;
		PopupList artifactsList;
		Button artifactsGive;
		Button artifactsEquip;
		Button artifactsUnequip;
		PopupList artifactsCollected;
		PopupList artifactsEquipped;
		Button artifactsUse;
		Button artifactsReset;
		Button artifactsRemove;
		Panel panelConfig;
		PopupList configSetting1;
		PopupList configSetting2;
		PopupList configSetting3;
		PopupList configSetting4;
		PopupList configSetting5;
		EditableText configSettingValue;
		Button configRebuildFlora;
		Button configRebuildLevel;
		Button configRestartLevel;
		Button configLog1;
		Button configLog2;
		Button configLog3;
		Button configLog4;
		Button configLog5;
		Button configClearEnemies;
		Button configClearFlora;
		PopupList configSelectLevel;
		PopupList configInput;
		PopupList configInputCommand;
		Button configRebuildSprites;
		Button configRebuildPlayer;
		Button configSaveGame;
		Button configLoadGame;
		Panel panelConsole;
		Panel panelShader;
		PopupList shaderEffect;
		PopupList shaderMode;
		PopupList shaderSetting;
		EditableText shaderValue;
		Button shaderLog;
		CheckBox shaderDisplayDistanceField;
		Panel panelTexture;
		PopupList textureTexture;
		PopupList textureSetting;
		EditableText textureValue;
		Button textureLog;
		CheckBox textureDisplay;
		Button textureRebuildTextures;
		CheckBox textureHighlightAlpha;
		Panel panelDev;
		EditableText devPrompt;
		Button devPromptNext;
		Button devPromptPrev;
		PopupList devMenu;
		Button devPromptExecute;
		/// <summary>
		/// Holds the layout orientation on record for the scene's widgets.
		/// </summary>
		LayoutOrientation _currentLayoutOrientation;
		/// <summary>
		/// Starts out false; it is a single flag shared by the whole scene instance.
		/// </summary>
		bool mInternalChange = false;
		/// <summary>
		/// Stays null until assigned, so code must set it before adding to or reading from it.
		/// </summary>
		List<string> mPromptHistory;
		/// <summary>
		/// Defaults to zero, which is the first position in the prompt history list.
		/// </summary>
		int mPromptIndex;
		/// <summary>
		/// Keyed by string, so each key maps to at most one ConfigHistoryItem; like the prompt
		/// history, it is null until assigned.
		/// </summary>
		Dictionary<string, ConfigHistoryItem> mConfigHistory;

		private void InitializeWidget()
		{
			// Passes LayoutOrientation.Horizontal, so calling this parameterless overload always
			// builds the horizontal arrangement of the widgets.
			InitializeWidget(LayoutOrientation.Horizontal);
		}
	}
}
