namespace Adventures
{
	public partial class UIGame: Sce.PlayStation.HighLevel.UI.Scene
	{
		/// <summary>
		/// Sets fixed English captions on the panel widgets and gives each popup list one empty
		/// placeholder item with index 0 selected (two for artifactsList). For devMenu, the config
		/// setting lists, configSelectLevel, configInput and configInputCommand, PopulatePopupList
		/// later in this file replaces these placeholders with real entries.
		/// </summary>
		public void UpdateLanguage() 
		{
			this.generalSpeed.ListTitle = "Speed";
			this.generalSpeed.ListItems.Clear();
			this.generalSpeed.ListItems.AddRange(new[] { "" });
			this.generalSpeed.SelectedIndex = 0;
			this.generalUpdateMode.ListTitle = "Update Mode";
			this.generalUpdateMode.ListItems.Clear();
			this.generalUpdateMode.ListItems.AddRange(new[] { "" });
			this.generalUpdateMode.SelectedIndex = 0;
			this.generalRespawnPlayer.Text = "Respawn Player";
			this.generalPlayerPath.ListTitle = "Player Path";
			this.generalPlayerPath.ListItems.Clear();
			this.generalPlayerPath.ListItems.AddRange(new[] { "" });
			this.generalPlayerPath.SelectedIndex = 0;
			this.Label_1.Text = "Player Invulnerable";
			this.Label_2.Text = "Peacetime";
			this.generalColumn1.Text = "Render Enabled";
			this.Label_4.Text = "Flora";
			this.Label_5.Text = "Entities";
			this.Label_6.Text = "Vehicles";
			this.Label_7.Text = "Steerings";
			this.Label_8.Text = "Explosives";
			this.Label_9.Text = "Artifacts";
			this.Label_10.Text = "Enemies";
			this.generalColumn2.Text = "Player";
			this.Label_12.Text = "Colonies";
			this.Label_13.Text = "Clip Regions";
			this.Label_14.Text = "Collision Regions";
			this.Label_15.Text = "Touch Regions";
			this.Label_16.Text = "Draw Metrics";
			this.Label_17.Text = "Markers Only";
			this.Label_18.Text = "Vortices";
			this.generalColumn3.Text = "Unused";
			this.Label_20.Text = "Unused";
			this.Label_21.Text = "Unused";
			this.Label_22.Text = "Unused";
			this.Label_29.Text = "Unlock All Levels";
			this.Label_30.Text = "Unused";
			this.generalPlayerLevel.ListTitle = "Player Level";
			this.generalPlayerLevel.ListItems.Clear();
			this.generalPlayerLevel.ListItems.AddRange(new[] { "" });
			this.generalPlayerLevel.SelectedIndex = 0;
			this.Label_3.Text = "Debug Level Up";
			this.generalKillPlayer.Text = "Kill Player";
			this.Label_11.Text = "Pad Sensitivity";
			// Pad and edge-control fields start with these literal numeric strings as their
			// displayed text.
			this.generalPadSensitivity.Text = "0.5";
			this.Label_19.Text = "Pad Dead Zone";
			this.generalPadDeadZone.Text = "0.2";
			this.Label_23.Text = "Edge Control Height";
			this.Label_24.Text = "Edge Control Width";
			this.generalEdgeControlWidth.Text = "0.2";
			this.generalEdgeControlHeight.Text = "0.8";
			this.artifactsList.ListTitle = "Artifact List";
			this.artifactsList.ListItems.Clear();
			this.artifactsList.ListItems.AddRange(new[] { "", "" });
			this.artifactsList.SelectedIndex = 0;
			this.artifactsGive.Text = "Give Artifact";
			this.artifactsEquip.Text = "Equip";
			this.artifactsUnequip.Text = "Unequip";
			this.artifactsCollected.ListTitle = "Collected Artifacts";
			this.artifactsCollected.ListItems.Clear();
			this.artifactsCollected.ListItems.AddRange(new[] { "" });
			this.artifactsCollected.SelectedIndex = 0;
			this.artifactsEquipped.ListTitle = "Equipped Artifacts";
			this.artifactsEquipped.ListItems.Clear();
			this.artifactsEquipped.ListItems.AddRange(new[] { "" });
			this.artifactsEquipped.SelectedIndex = 0;
			this.artifactsUse.Text = "Use Artifact";
			this.artifactsReset.Text = "Reset Artifact";
			this.artifactsRemove.Text = "Remove Artifact";
			this.configSetting1.ListTitle = "Variable";
			this.configSetting1.ListItems.Clear();
			this.configSetting1.ListItems.AddRange(new[] { "" });
			this.configSetting1.SelectedIndex = 0;
			this.configSetting2.ListTitle = "Variable";
			this.configSetting2.ListItems.Clear();
			this.configSetting2.ListItems.AddRange(new[] { "" });
			this.configSetting2.SelectedIndex = 0;
			this.configSetting3.ListTitle = "Variable";
			this.configSetting3.ListItems.Clear();
			this.configSetting3.ListItems.AddRange(new[] { "" });
			this.configSetting3.SelectedIndex = 0;
			this.configSetting4.ListTitle = "Variable";
			this.configSetting4.ListItems.Clear();
			this.configSetting4.ListItems.AddRange(new[] { "" });
			this.configSetting4.SelectedIndex = 0;
			this.configSetting5.ListTitle = "Variable";
			this.configSetting5.ListItems.Clear();
			this.configSetting5.ListItems.AddRange(new[] { "" });
			this.configSetting5.SelectedIndex = 0;
			this.configRebuildFlora.Text = "Rebuild Flora";
			this.configRebuildLevel.Text = "Rebuild Level";
			this.configRestartLevel.Text = "Restart Level";
			this.configClearEnemies.Text = "Clear Enemies";
			this.configClearFlora.Text = "Clear Flora";
			this.configSelectLevel.ListTitle = "Level";
			this.configSelectLevel.ListItems.Clear();
			this.configSelectLevel.ListItems.AddRange(new[] { "" });
			this.configSelectLevel.SelectedIndex = 0;
			this.configInput.ListTitle = "Input";
			this.configInput.ListItems.Clear();
			this.configInput.ListItems.AddRange(new[] { "" });
			this.configInput.SelectedIndex = 0;
			this.configInputCommand.ListTitle = "Binding";
			this.configInputCommand.ListItems.Clear();
			this.configInputCommand.ListItems.AddRange(new[] { "" });
			this.configInputCommand.SelectedIndex = 0;
			this.configRebuildSprites.Text = "Rebuild Sprites";
			this.configRebuildPlayer.Text = "Rebuild Player";
			this.configSaveGame.Text = "Save Game";
			this.configLoadGame.Text = "Load Game";
			this.shaderEffect.ListTitle = "Effect";
			this.shaderEffect.ListItems.Clear();
			this.shaderEffect.ListItems.AddRange(new[] { "" });
			this.shaderEffect.SelectedIndex = 0;
			this.shaderMode.ListTitle = "Mode";
			this.shaderMode.ListItems.Clear();
			this.shaderMode.ListItems.AddRange(new[] { "" });
			this.shaderMode.SelectedIndex = 0;
			this.shaderSetting.ListTitle = "Variable";
			this.shaderSetting.ListItems.Clear();
			this.shaderSetting.ListItems.AddRange(new[] { "" });
			this.shaderSetting.SelectedIndex = 0;
			this.textureTexture.ListTitle = "Texture";
			this.textureTexture.ListItems.Clear();
			this.textureTexture.ListItems.AddRange(new[] { "" });
			this.textureTexture.SelectedIndex = 0;
			this.textureSetting.ListTitle = "Variable";
			this.textureSetting.ListItems.Clear();
			this.textureSetting.ListItems.AddRange(new[] { "" });
			this.textureSetting.SelectedIndex = 0;
			this.textureValue.Text = "Value";
			this.textureRebuildTextures.Text = "Rebuild Textures";
			this.devMenu.ListTitle = "Development Options";
			this.devMenu.ListItems.Clear();
			this.devMenu.ListItems.AddRange(new[] { "" });
		}

		void onShowing(object sender, System.EventArgs e)
		{
			var orientation = this._currentLayoutOrientation;
		}

		private void onShown(object sender, System.EventArgs e)
		{
			var orientation = this._currentLayoutOrientation;
		}

		public UIGame()
		{
			// Must run first, because every widget field used below, such as devMenu and
			// devPrompt, is created by InitializeWidget.
			this.InitializeWidget();
		
			// Fills the panel menu with the names of Game.DevPanels and preselects the panel
			// stored in App.sGame.mDevPanel. The SelectionChanged handler is attached only after
			// the list has been filled.
			this.PopulatePopupList(this.devMenu, typeof(Game.DevPanels), (int)App.sGame.mDevPanel);
			// The new list index is cast straight to Game.DevPanels, so list order must match enum
			// order, which PopulatePopupList(Type) gives by adding names for values 0 upward.
			this.devMenu.SelectionChanged += (sender, e) =>
			this.SelectDevPanel((Game.DevPanels)e.NewIndex);

			// Holds commands typed into the prompt, in order, for recall with the previous and
			// next buttons. mPromptIndex points at the entry last shown or added.
			this.mPromptHistory = new System.Collections.Generic.List<string>(32);
			this.devPrompt.TextChanged += (sender, e) =>
			{
				// Empty text is ignored. mInternalChange is true while the previous or next button
				// writes a recalled command, so recalling an entry only displays it and does not
				// parse it again.
				if (e.NewText != "" && mInternalChange == false)
				{
					string newCommand = e.NewText;

					App.sGlobalParser.Parse(newCommand, true, false);

					// Consecutive duplicates are dropped. Typing "a", "a", "b" stores ["a","b"],
					// and the index moves to the newest entry after each add.
					if (mPromptHistory.Count == 0 || newCommand != mPromptHistory[mPromptHistory.Count - 1])
					{
						mPromptHistory.Add(newCommand);
						mPromptIndex = mPromptHistory.Count - 1;
					}
				}
			};

			// Re-runs whatever text is in the prompt without touching the history. This is how a
			// recalled command gets executed.
			this.devPromptExecute.ButtonAction += (sender, e) =>
			{
				string newCommand = this.devPrompt.Text;

				App.sGlobalParser.Parse(newCommand, true, false);
			};

			this.devPromptPrev.ButtonAction += (sender, e) =>
			{
				// Stops at the oldest entry. With history ["a","b"] and index 1, one press shows
				// "a" at index 0, and a second press does nothing.
				if (this.mPromptIndex > 0)
				{
					this.mPromptIndex--;

					// Raises the flag around the assignment so the TextChanged handler skips
					// parsing and does not append to history. It is cleared straight after, so the
					// next typed text is handled normally.
					this.mInternalChange = true;
					this.devPrompt.Text = this.mPromptHistory[this.mPromptIndex];
					this.mInternalChange = false;
				}
			};

			this.devPromptNext.ButtonAction += (sender, e) =>
			{
				// Stops at the newest entry. The index can never pass Count - 1, so the history
				// lookup stays in range.
				if (this.mPromptIndex < this.mPromptHistory.Count - 1)
				{
					this.mPromptIndex++;

					this.mInternalChange = true;
					this.devPrompt.Text = this.mPromptHistory[this.mPromptIndex];
					this.mInternalChange = false;
				}
			};

			// Each panel initialiser attaches its own handlers and fills its lists.
			// ConfigPanelInitialise needs mConfigHistory in place before any configSetting
			// selection handler runs, and it creates it itself.
			ConfigPanelInitialise();
			GeneralPanelInitialise();
			ArtifactsPanelInitialise();
			ShaderPanelInitialise();
			TexturePanelInitialise();
		}

		public void Update(float time, bool forcedRefresh = false)
		{
			// Holding R, or a forced refresh, suppresses panel cycling so those buttons can be
			// used by other code. A forced refresh also skips this block, which keeps
			// SelectDevPanel's call back into Update from cycling again.
			if (!forcedRefresh && (App.sGamePadData.Buttons & Sce.PlayStation.Core.Input.GamePadButtons.R) == 0)
			{
				if ((App.sGamePadData.ButtonsDown & Sce.PlayStation.Core.Input.GamePadButtons.Start) != 0)
				{
					// Start steps back one panel and wraps. From panel 0 it goes to -1, which
					// becomes the last enum value.
					int newPanel = (int)App.sGame.mDevPanel - 1;
					if (newPanel < 0)
					{
						newPanel = System.Enum.GetValues(typeof(Game.DevPanels)).Length - 1;
					}
					this.devMenu.SelectedIndex = newPanel;
					SelectDevPanel((Game.DevPanels)newPanel);
					// Returns early because SelectDevPanel already calls Update with
					// forcedRefresh, which refreshes the newly chosen panel.
					return;
				}
				else if ((App.sGamePadData.ButtonsDown & Sce.PlayStation.Core.Input.GamePadButtons.Select) != 0)
				{
					// Select steps forward one panel and wraps. From the last value, index Length
					// becomes 0.
					int newPanel = (int)App.sGame.mDevPanel + 1;
					if (newPanel == System.Enum.GetValues(typeof(Game.DevPanels)).Length)
					{
						newPanel = 0;
					}
					this.devMenu.SelectedIndex = newPanel;
					this.SelectDevPanel((Game.DevPanels)newPanel);
					return;
				}
			}

			// Only the visible panel is refreshed each frame. A DevPanels value without a case
			// here gets no per-frame update.
			switch (App.sGame.mDevPanel)
			{
				case Game.DevPanels.Config:
					ConfigPanelUpdate(forcedRefresh);
					break;
				case Game.DevPanels.General:
					GeneralPanelUpdate(forcedRefresh);
					break;
				case Game.DevPanels.Artifacts:
					ArtifactsPanelUpdate(forcedRefresh);
					break;
				case Game.DevPanels.Shader:
					ShaderPanelUpdate(forcedRefresh);
					break;
				case Game.DevPanels.Texture:
					TexturePanelUpdate(forcedRefresh);
					break;
				case Game.DevPanels.Console:
					ConsolePanelUpdate(forcedRefresh);
					break;
			}
		}

		/// <summary>
		/// Finds a widget by the name of a non-public instance field of this class, using
		/// reflection. It returns null when no such field exists, and the cast throws if the field
		/// is not a Widget.
		/// </summary>
		public Sce.PlayStation.HighLevel.UI.Widget GetWidget(string name)
		{
			System.Type type = this.GetType();
			System.Reflection.BindingFlags binding = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			System.Reflection.FieldInfo fieldInfo = type.GetField(name, binding);
			if (fieldInfo == null)
			{
				return null;
			}
			Sce.PlayStation.HighLevel.UI.Widget widget = (Sce.PlayStation.HighLevel.UI.Widget)fieldInfo.GetValue(this);
			return widget;
		}

		/// <summary>
		/// Fills the list with enum names for the values 0 to count - 1, so the enum is expected to
		/// be numbered contiguously from 0. A selection past the end is clamped to the last item;
		/// for example, 6 names with selection 9 gives index 5.
		/// </summary>
		private void PopulatePopupList(Sce.PlayStation.HighLevel.UI.PopupList popupList, System.Type type, int selection)
		{
			Sce.PlayStation.HighLevel.UI.PopupListItemCollection list = popupList.ListItems;
			list.Clear();
			int debugCommandsCount = System.Enum.GetValues(type).Length;
			for (int i = 0; i < debugCommandsCount; ++i)
			{
				list.Add(System.Enum.GetName(type, i));
			}

			if (selection < debugCommandsCount || selection == 0)
			{
				popupList.SelectedIndex = selection;
			}
			else
			{
				popupList.SelectedIndex = (debugCommandsCount - 1);
			}
		}

		/// <summary>
		/// Same clamping as the enum overload, but with a string array. A null array is treated as
		/// empty, so with selection 0 the empty list gets SelectedIndex 0.
		/// </summary>
		private void PopulatePopupList(Sce.PlayStation.HighLevel.UI.PopupList popupList, string[] options, int selection)
		{
			Sce.PlayStation.HighLevel.UI.PopupListItemCollection list = popupList.ListItems;
			list.Clear();
			if (options != null)
			{
				for (int i = 0; i < options.Length; ++i)
				{
					list.Add(options[i]);
				}
			}

			int optionsCount = (options != null) ? options.Length : 0;
			if (selection < optionsCount || selection == 0)
			{
				popupList.SelectedIndex = selection;
			}
			else
			{
				popupList.SelectedIndex = (optionsCount - 1);
			}
		}

		private void ExecuteCommand(string command)
		{
			// Sends the command to the global parser with the same two flags that the prompt and
			// the value box use.
			App.sGlobalParser.Parse(command, true, false);
		}

		/// <summary>
		/// Panels are found by naming convention: each DevPanels value needs a non-public field
		/// named "panel" plus the value's name, for example "panelConfig" for Config. Otherwise
		/// GetWidget returns null and setting Visible fails.
		/// </summary>
		public void SelectDevPanel(Game.DevPanels panel)
		{
			// disable old panel
			if (panel != App.sGame.mDevPanel)
			{
				// Only the outgoing panel is hidden, and only when it differs from the new one.
				// Reselecting the current panel just shows it again and refreshes it.
				string oldPanelName = "panel" + System.Enum.GetName(typeof(Game.DevPanels), App.sGame.mDevPanel);
				var oldWidget = this.GetWidget(oldPanelName);
				oldWidget.Visible = false;
			}

			// The new panel is stored before Update runs, because Update picks which panel to
			// refresh from App.sGame.mDevPanel.
			App.sGame.mDevPanel = panel;

			// enable new panel
			string panelName = "panel" + System.Enum.GetName(typeof(Game.DevPanels), panel);
			var widget = this.GetWidget(panelName);
			widget.Visible = true;

			// A forced refresh repopulates the new panel's lists at once instead of waiting for
			// its next per-frame check.
			Update(0f, true);
		}

		private void ConfigPanelInitialise()
		{
			// The value list for configInputCommand depends on the input name selected in
			// configInput, so configInput must be filled first.
			PopulatePopupList(this.configSelectLevel, LevelManager.mDebugLevelList, 0);
			PopulatePopupList(this.configInput, Tuna.TTDebug.GetDebugCommandInputNames(), 0);
			PopulatePopupList(this.configInputCommand, Tuna.TTDebug.GetDebugCommandInputValues((string)this.configInput.ListItems[this.configInput.SelectedIndex]), 0);

			// Remembers the selection per setting level; ConfigPanelSetDropItem reads mIndex from
			// it to restore a child list's index. It is created before the selection handlers
			// below can use it.
			mConfigHistory = new System.Collections.Generic.Dictionary<string, ConfigHistoryItem>(64);
			// The five configSetting lists form a cascade, each holding the child names of the
			// setting chosen in the list above, to a depth of five. Changing the top list rebuilds
			// every list below it, in order from top to bottom.
			this.configSetting1.SelectionChanged += (sender, e) =>
			{
				this.ConfigPanelSetDropItem(this.configSetting1, this.configSetting2);
				this.ConfigPanelSetDropItem(this.configSetting2, this.configSetting3);
				this.ConfigPanelSetDropItem(this.configSetting3, this.configSetting4);
				this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
				// The last level has no child list, so this call only writes the value when the
				// selected setting is a leaf.
				this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
			};
			this.configSetting2.SelectionChanged += (sender, e) =>
			{
				// Lower levels first pass the parent and the changed list to
				// ConfigPanelSetHistory, then rebuild only the lists beneath themselves.
				this.ConfigPanelSetHistory(this.configSetting1, this.configSetting2);
				this.ConfigPanelSetDropItem(this.configSetting2, this.configSetting3);
				this.ConfigPanelSetDropItem(this.configSetting3, this.configSetting4);
				this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
				this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
			};
			this.configSetting3.SelectionChanged += (sender, e) =>
			{
				this.ConfigPanelSetHistory(this.configSetting2, this.configSetting3);
				this.ConfigPanelSetDropItem(this.configSetting3, this.configSetting4);
				this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
				this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
			};
			this.configSetting4.SelectionChanged += (sender, e) =>
			{
				this.ConfigPanelSetHistory(this.configSetting3, this.configSetting4);
				this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
				this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
			};
			this.configSetting5.SelectionChanged += (sender, e) =>
			{
				this.ConfigPanelSetHistory(this.configSetting4, this.configSetting5);
				this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
			};
			this.configSettingValue.TextChanged += (sender, e) =>
			{
				string settingName;
				TTSetting setting;
				// ConfigPanelGetCurrentSettingName supplies the setting that the cascade currently
				// points at. With no setting, the edit is ignored.
				this.ConfigPanelGetCurrentSettingName(out settingName, out setting);
				if (setting != null)
				{
					string value = setting.String;
					// Parses only real changes, so text written back by ConfigPanelUpdate or
					// ConfigPanelSetDropItem, which equals setting.String, does not re-issue a
					// command. Entering 4 for path A.B parses "A.B 4".
					if (value != e.NewText)
					{
						string newCommand = settingName + " " + e.NewText;

						App.sGlobalParser.Parse(newCommand, true, false);
					}
				}
			};

			// All five log buttons share one handler, which works out from the sender which level
			// to log.
			this.configLog1.ButtonAction += this.ConfigPanelLogDelegate;
			this.configLog2.ButtonAction += this.ConfigPanelLogDelegate;
			this.configLog3.ButtonAction += this.ConfigPanelLogDelegate;
			this.configLog4.ButtonAction += this.ConfigPanelLogDelegate;
			this.configLog5.ButtonAction += this.ConfigPanelLogDelegate;

			this.configSelectLevel.SelectionChanged += (sender, args) =>
			{
				// The save state is updated before LoadLevel, so it runs while the outgoing level
				// is still loaded.
				App.sGame.UpdateSaveGameState();
				// The index of the popup is used directly on mDebugLevelList, so the list must
				// hold those entries in the same order, as PopulatePopupList gives.
				App.sGame.LoadLevel(LevelManager.mDebugLevelList[args.NewIndex]);
			};

			this.configRebuildFlora.ButtonAction += (sender, args) =>
			{
				const string command = "RebuildFlora";
				this.ExecuteCommand(command);
			};

			this.configClearFlora.ButtonAction += (sender, args) =>
			{
				const string command = "MobClear Flora";
				this.ExecuteCommand(command);
			};

			this.configClearEnemies.ButtonAction += (sender, args) =>
			{
				// Runs three MobClear commands in sequence, one for each type named in the
				// strings.
				string command = "MobClear Seedling";
				this.ExecuteCommand(command);
				command = "MobClear SoloShip";
				this.ExecuteCommand(command);
				command = "MobClear Explosive";
				this.ExecuteCommand(command);
			};

			this.configRebuildSprites.ButtonAction += (sender, args) =>
			{
				const string command = "RebuildSprites";
				this.ExecuteCommand(command);
			};
			this.configRebuildLevel.ButtonAction += (sender, args) =>
			{
				const string command = "RebuildLevel";
				this.ExecuteCommand(command);
			};
			this.configRestartLevel.ButtonAction += (sender, args) =>
			{
				const string command = "RestartLevel";
				this.ExecuteCommand(command);
			};

			this.configSaveGame.ButtonAction += (sender, args) =>
			{
				const string command = "SaveGame";
				this.ExecuteCommand(command);
			};
			this.configLoadGame.ButtonAction += (sender, args) =>
			{
				const string command = "LoadGame";
				this.ExecuteCommand(command);
			};

			this.configRebuildPlayer.ButtonAction += (sender, args) =>
			{
				// PlayerDebugLevelUp is switched off through the parser before the rebuild, and
				// only when it is set.
				if (App.sPlayerState.m_PlayerDebugLevelUp)
				{
					App.sGlobalParser.Parse("PlayerDebugLevelUp False", true, false);
				}
				const string command = "RebuildPlayer";
				this.ExecuteCommand(command);
			};

			this.configInput.SelectionChanged += (sender, args) =>
			{
				// A new input resets its command list to index 0, because the values differ for
				// each input.
				this.PopulatePopupList(this.configInputCommand, Tuna.TTDebug.GetDebugCommandInputValues((string)this.configInput.ListItems[this.configInput.SelectedIndex]), 0);
			};
			this.configInputCommand.SelectionChanged += (sender, args) =>
			{
				// The selected list index is passed as the value for the selected input.
				Tuna.TTDebug.DebugCommandSetValue((string)this.configInput.ListItems[this.configInput.SelectedIndex], this.configInputCommand.SelectedIndex);
			};
		}

		public void ConfigPanelUpdate(bool forcedRefresh)
		{
			// variables
			{
				// This is the top level's current name. It is read before any repopulation so that
				// it can be checked against the global settings.
				string settingName = this.configSetting1.ListItems[this.configSetting1.SelectedIndex];
				TTSetting setting;

				// A forced refresh rebuilds all five levels from the globals and keeps the top
				// index. The rest of the tree restores indices from history through
				// ConfigPanelSetDropItem's default of -1.
				if (forcedRefresh)
				{
					this.PopulatePopupList(this.configSetting1, TTScript.sGlobals.GetSettingNames(), this.configSetting1.SelectedIndex);
					this.ConfigPanelSetDropItem(this.configSetting1, this.configSetting2);
					this.ConfigPanelSetDropItem(this.configSetting2, this.configSetting3);
					this.ConfigPanelSetDropItem(this.configSetting3, this.configSetting4);
					this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
					this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
				}
				else if (TTScript.GetIfExists(settingName, out setting) && this.configSetting1.ListItems.Count == TTScript.sGlobals.Count)
				{
					TTSetting parent = setting;

					if (this.configSetting2.ListItems.Count > 0)
					{
						settingName = this.configSetting2.ListItems[this.configSetting2.SelectedIndex];
						if (parent.GetIfExists(settingName, out setting) && this.configSetting2.ListItems.Count == parent.Count)
						{
							parent = setting;
							if (this.configSetting3.ListItems.Count > 0)
							{
								settingName = this.configSetting3.ListItems[this.configSetting3.SelectedIndex];
								if (parent.GetIfExists(settingName, out setting) && this.configSetting3.ListItems.Count == parent.Count)
								{
									parent = setting;
									if (this.configSetting4.ListItems.Count > 0)
									{
										settingName = this.configSetting4.ListItems[this.configSetting4.SelectedIndex];
										if (parent.GetIfExists(settingName, out setting) && this.configSetting4.ListItems.Count == parent.Count)
										{
											parent = setting;
											if (this.configSetting5.ListItems.Count > 0)
											{
												settingName = this.configSetting5.ListItems[this.configSetting5.SelectedIndex];
												if (parent.GetIfExists(settingName, out setting) && this.configSetting5.ListItems.Count == parent.Count)
												{
													parent = setting;
												}
												else
												{
													// A mismatch at level 5 rebuilds only level 5 from
													// level 4.
													this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
													this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
												}
											}
										}
										else
										{
											// A mismatch at level 4 rebuilds levels 4 and 5 from
											// level 3.
											this.ConfigPanelSetDropItem(this.configSetting3, this.configSetting4);
											this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
											this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
										}
									}
								}
								else
								{
									// A mismatch at level 3 rebuilds levels 3 to 5 from level 2.
									this.ConfigPanelSetDropItem(this.configSetting2, this.configSetting3);
									this.ConfigPanelSetDropItem(this.configSetting3, this.configSetting4);
									this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
									this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
								}
							}
						}
						else
						{
							// A mismatch at level 2 rebuilds levels 2 to 5 from level 1.
							this.ConfigPanelSetDropItem(this.configSetting1, this.configSetting2);
							this.ConfigPanelSetDropItem(this.configSetting2, this.configSetting3);
							this.ConfigPanelSetDropItem(this.configSetting3, this.configSetting4);
							this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
							this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
						}
					}
				}
				else
				{
					// The top name is missing or the global count changed, so the whole cascade is
					// rebuilt from the globals, as in the forced case.
					this.PopulatePopupList(this.configSetting1, TTScript.sGlobals.GetSettingNames(), this.configSetting1.SelectedIndex);
					this.ConfigPanelSetDropItem(this.configSetting1, this.configSetting2);
					this.ConfigPanelSetDropItem(this.configSetting2, this.configSetting3);
					this.ConfigPanelSetDropItem(this.configSetting3, this.configSetting4);
					this.ConfigPanelSetDropItem(this.configSetting4, this.configSetting5);
					this.ConfigPanelSetDropItem(this.configSetting5, null, 0);
				}

				this.ConfigPanelGetCurrentSettingName(out settingName, out setting);
				if (setting != null)
				{
					string value = setting.String;
					// Writes only when the text differs. This avoids firing TextChanged every
					// frame, and that handler compares against setting.String as well.
					if (this.configSettingValue.Text != value)
					{
						this.configSettingValue.Text = value;
					}
				}
			}

			// select level
			{
				// The level list is rebuilt on a forced refresh, or when its length no longer
				// matches the level list it shows.
				if (forcedRefresh || this.configSelectLevel.ListItems.Count != LevelManager.mDebugLevelList.Length)
				{
					this.PopulatePopupList(this.configSelectLevel, LevelManager.mDebugLevelList, this.configSelectLevel.SelectedIndex);
				}

				// immediately correct out of sync popup
				if (this.configSelectLevel.ListItems[this.configSelectLevel.SelectedIndex] != Level.sFilename)
				{
					int i = 0;
					foreach (string levelName in LevelManager.mDebugLevelList)
					{
						if (string.Compare(levelName, Level.sFilename, true) == 0)
						{
							this.configSelectLevel.SelectedIndex = i;
							break;
						}
						i++;
					}
				}
			}

			// debug commands
			{
				// The input names are rebuilt when their count changes, and then the command list
				// for the newly selected input. Both keep their current indices, clamped by
				// PopulatePopupList.
				if (this.configInput.ListItems.Count != Tuna.TTDebug.GetDebugCommandInputNamesCount())
				{
					this.PopulatePopupList(this.configInput, Tuna.TTDebug.GetDebugCommandInputNames(), this.configInput.SelectedIndex);
					this.PopulatePopupList(this.configInputCommand, Tuna.TTDebug.GetDebugCommandInputValues((string)this.configInput.ListItems[this.configInput.SelectedIndex]), this.configInputCommand.SelectedIndex);
				}
				// The command list is checked again on its own, because its value count can change
				// without the input names changing.
				if (this.configInputCommand.ListItems.Count != Tuna.TTDebug.GetDebugCommandInputValuesCount((string)this.configInput.ListItems[this.configInput.SelectedIndex]))
				{
					this.PopulatePopupList(this.configInputCommand, Tuna.TTDebug.GetDebugCommandInputValues((string)this.configInput.ListItems[this.configInput.SelectedIndex]), this.configInputCommand.SelectedIndex);
				}
			}
		}

		private void ConfigPanelLogDelegate(object sender, Sce.PlayStation.HighLevel.UI.TouchEventArgs e)
		{
			try
			{
				Sce.PlayStation.HighLevel.UI.PopupList popupList;
				// Maps the pressed log button to the popup at the same level. Any sender other
				// than buttons 1 to 4 falls through to configSetting5.
				if (sender == this.configLog1)
				{
					popupList = this.configSetting1;
				}
				else if (sender == this.configLog2)
				{
					popupList = this.configSetting2;
				}
				else if (sender == this.configLog3)
				{
					popupList = this.configSetting3;
				}
				else if (sender == this.configLog4)
				{
					popupList = this.configSetting4;
				}
				else
				{
					popupList = this.configSetting5;
				}

				TTSetting setting;
				string settingName;
				this.ConfigPanelGetSetting(popupList, out setting, out settingName);
				// Logs the setting at the full dotted path down to that level, passing 0 as the
				// second argument. Any exception from the lookup or the log is caught and ignored.
				setting.Log(settingName, 0);
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Clears the child, then looks at the setting selected in the parent. If that setting has
		/// children, they fill the child list; if it is a leaf, its value goes into the value box.
		/// With no child, only the leaf case does anything.
		/// </summary>
		private void ConfigPanelSetDropItem(Sce.PlayStation.HighLevel.UI.PopupList parent, Sce.PlayStation.HighLevel.UI.PopupList child, int childIndex = -1)
		{
			if (child != null)
			{
				child.ListItems.Clear();
			}
			if (parent.ListItems.Count > 0)
			{
				TTSetting setting;
				string settingName;
				this.ConfigPanelGetSetting(parent, out setting, out settingName);
				// A Count of zero marks a leaf setting. An empty parent list skips the lookup
				// entirely, leaving the child empty.
				if (setting.Count != 0)
				{
					if (child != null)
					{
						// -1 means restore the index remembered for this parent. The selection
						// handlers pass 0 only on the last level, where there is no child to fill.
						if (childIndex == -1)
						{
							childIndex = this.ConfigPanelGetHistory(parent).mIndex;
						}
						this.PopulatePopupList(child, setting.GetSettingNames(), childIndex);
					}
				}
				else
				{
					string value = setting.String;
					this.configSettingValue.Text = value;
				}
			}
		}

		private void ConfigPanelGetSetting(Sce.PlayStation.HighLevel.UI.PopupList popupList, out TTSetting setting, out string settingName)
		{
			// Resolves the dotted path built for the list through TTScript.Get.
			this.ConfigPanelGetSettingName(popupList, out settingName);
			setting = TTScript.Get(settingName);
		}
		private void ConfigPanelGetSettingName(Sce.PlayStation.HighLevel.UI.PopupList popupList, out string settingName)
		{
			// Builds the path from the top list down to the given list, joined with dots. For
			// configSetting3 with "A", "B" and "C" selected, it yields "A.B.C". A list outside the
			// five yields only the top name.
			settingName = this.configSetting1.ListItems[this.configSetting1.SelectedIndex];
			if (popupList == this.configSetting5 || popupList == this.configSetting4 || popupList == this.configSetting3 || popupList == this.configSetting2)
			{
				settingName = settingName + "." + this.configSetting2.ListItems[this.configSetting2.SelectedIndex];
			}
			if (popupList == this.configSetting5 || popupList == this.configSetting4 || popupList == this.configSetting3)
			{
				settingName = settingName + "." + this.configSetting3.ListItems[this.configSetting3.SelectedIndex];
			}
			if (popupList == this.configSetting5 || popupList == this.configSetting4)
			{
				settingName = settingName + "." + this.configSetting4.ListItems[this.configSetting4.SelectedIndex];
			}
			if (popupList == this.configSetting5)
			{
				settingName = settingName + "." + this.configSetting5.ListItems[this.configSetting5.SelectedIndex];
			}
		}
	}
}
