/*
 * Drives the debug panels of UIGame: per-setting history for the config lists, a paged console
 * viewer, and the shader, procedural-texture and general panels. Values are read from the TTScript
 * settings tree by dotted names, and edits go back as "name value" commands through
 * App.sGlobalParser. Each Initialise method fills its lists and attaches event handlers, so
 * calling one twice would attach every handler twice. Each Update method polls the game state and
 * brings popup lists and text fields back in line with it, and forcedRefresh rebuilds the lists.
 * Handlers compare the new value with the stored one, so a widget set by an Update method does not
 * send the same command again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.HighLevel.UI;
//----------------------------------------------------------------------------
using Tuna;
using ZalsaLix;
//----------------------------------------------------------------------------

namespace Adventures
{
	public partial class UIGame : Scene
	{
		/// <summary>
		/// Record kept in mConfigHistory, keyed by setting name, holding the child index last
		/// chosen under that setting.
		/// </summary>
		private class ConfigHistoryItem
		{
			/// <summary>
			/// Written by ConfigPanelSetHistory; a newly created item starts at 0.
			/// </summary>
			public int mIndex;
		}

		/// <summary>
		/// Walks down up to five config popup lists and appends each selected item as a dotted
		/// segment while the setting reached so far still has children (Count &gt; 0). It stops at
		/// the first leaf. For example, if list 1 selects "A", which has children, and list 2
		/// selects "B", which has none, the results are "A.B" and that leaf setting. If even the
		/// fifth level still has children, setting comes back null but settingName keeps the full
		/// five-part path.
		/// </summary>
		private void ConfigPanelGetCurrentSettingName(out string settingName, out TTSetting setting)
		{
			settingName = configSetting1.ListItems[configSetting1.SelectedIndex];
			setting = TTScript.Get(settingName);
			if(setting.Count > 0)
			{
				settingName = settingName+"."+configSetting2.ListItems[configSetting2.SelectedIndex];
				setting = TTScript.Get(settingName);
				if(setting.Count > 0)
				{
					settingName = settingName+"."+configSetting3.ListItems[configSetting3.SelectedIndex];
					setting = TTScript.Get(settingName);
					if(setting.Count > 0)
					{
						settingName = settingName+"."+configSetting4.ListItems[configSetting4.SelectedIndex];
						setting = TTScript.Get(settingName);
						if(setting.Count > 0)
						{
							settingName = settingName+"."+configSetting5.ListItems[configSetting5.SelectedIndex];
							setting = TTScript.Get(settingName);
							if(setting.Count > 0)
							{
								// No leaf was reached within the five lists, so callers must
								// handle a null setting.
								setting = null;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks up the name from ConfigPanelGetSettingName in mConfigHistory. A missing entry is
		/// created and stored with mIndex 0, so repeated calls for the same name return the same
		/// object.
		/// </summary>
		private ConfigHistoryItem ConfigPanelGetHistory(PopupList popupList)
		{
			string settingName;
			ConfigPanelGetSettingName(popupList, out settingName);
			ConfigHistoryItem historyItem;
			if(!mConfigHistory.TryGetValue(settingName, out historyItem))
			{
				historyItem = new ConfigHistoryItem();
				mConfigHistory.Add(settingName, historyItem);
			}
			return historyItem;
		}

		/// <summary>
		/// Updates only an entry that already exists. If no history was created for the parent's
		/// name, the child's index is not recorded, so ConfigPanelGetHistory has to run for that
		/// name first.
		/// </summary>
		private void ConfigPanelSetHistory(PopupList parent, PopupList child)
		{
			string settingName;
			ConfigPanelGetSettingName(parent, out settingName);
			ConfigHistoryItem historyItem;
			if(mConfigHistory.TryGetValue(settingName, out historyItem))
			{
				historyItem.mIndex = child.SelectedIndex;
			}
		}

		/// <summary>
		/// Shows a window of TTDebug.sConsoleOutput that ends at TTDebug.sConsoleOutputLine. Paging
		/// is skipped on a forced refresh or while R is held.
		/// </summary>
		private void ConsolePanelUpdate(bool forcedRefresh)
		{
			// scrolling
			if(!forcedRefresh && (App.sGamePadData.Buttons&GamePadButtons.R) == 0)
			{
				if((App.sGamePadData.ButtonsDown&GamePadButtons.Up) != 0)
				{
					// Pages by numLines-2, so two lines stay on screen across a page. With 20
					// lines and the position at 50, Up moves it to 32.
					TTDebug.sConsoleOutputLine -= App.sDebugConsole.numLines-2;
					if(TTDebug.sConsoleOutputLine < 0)
					{
						TTDebug.sConsoleOutputLine = 0;
					}
				}
				else
				if((App.sGamePadData.ButtonsDown&GamePadButtons.Down) != 0)
				{
					TTDebug.sConsoleOutputLine += App.sDebugConsole.numLines-2;
					// Clamps to the last line. With empty output this sets the position to -1,
					// which the window start below turns into 0, and the loop then writes nothing.
					if(TTDebug.sConsoleOutputLine > TTDebug.sConsoleOutput.Count-1)
					{
						TTDebug.sConsoleOutputLine = TTDebug.sConsoleOutput.Count-1;
					}
				}
			}

			// fill in screen
			int i = TTDebug.sConsoleOutputLine-App.sDebugConsole.numLines+1;
			if(i < 0) i = 0;
			for(int j = i; j < i+App.sDebugConsole.numLines && j < TTDebug.sConsoleOutput.Count; j++)
			{
				App.sDebugConsole.WriteLine(TTDebug.sConsoleOutput[j]);
			}
		}

		/// <summary>
		/// Fills the effect list from the MapEffectManager.Types names, using the manager's current
		/// type as the selection, and then hooks up the shader widgets.
		/// </summary>
		private void ShaderPanelInitialise()
		{
			PopulatePopupList(shaderEffect, typeof(MapEffectManager.Types), (int)App.sMapEffectManager.mMapEffectType);
			shaderEffect.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				// A selection equal to the active type does nothing. ShaderPanelUpdate sets this
				// list to the active type, so that does not regenerate the effect.
				if(e.NewIndex != (int)App.sMapEffectManager.mMapEffectType)
				{
					// regenerate effect
					App.sMapEffectManager.Select((MapEffectManager.Types)e.NewIndex);
					// update mode list
					if(App.sMapEffectManager.mCurrentEffect != null)
					{
						// The new effect's modes replace the list, with its current mode selected.
						PopulatePopupList(shaderMode, App.sMapEffectManager.mCurrentEffect.GetModes(), App.sMapEffectManager.mCurrentEffect.Mode);
					}
					else
					{
						shaderMode.ListItems.Clear();
					}
					// update setting
					shaderSetting.ListItems.Clear();
					shaderValue.Text = "";
					if(App.sMapEffectManager.mCurrentEffect != null)
					{
						string settingName = App.sMapEffectManager.mCurrentEffect.SettingName;
						if(settingName != null)
						{
							TTSetting setting = TTScript.Get(settingName);
							// The setting list starts on its first child, and the value field
							// shows that child's string.
							PopulatePopupList(shaderSetting, setting.GetSettingNames(), 0);
							shaderValue.Text = setting.Get(shaderSetting.ListItems[0]).String;
						}
					}
				}
			};
			shaderMode.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				// Reacts only when an effect exists and the mode really differs, so
				// ShaderPanelUpdate resyncing the list to the current mode is ignored.
				if(App.sMapEffectManager.mCurrentEffect != null && e.NewIndex != App.sMapEffectManager.mCurrentEffect.Mode)
				{
					// regenerate mode
					App.sMapEffectManager.mCurrentEffect.SetMode(e.NewIndex);
					// Parameters are read again after SetMode.
					App.sMapEffectManager.mCurrentEffect.ReadParams(true);
				}
			};
			shaderSetting.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				if(App.sMapEffectManager.mCurrentEffect != null)
				{
					string settingName = App.sMapEffectManager.mCurrentEffect.SettingName;
					if(settingName != null)
					{
						TTSetting setting = TTScript.Get(settingName);
						shaderValue.Text = setting.Get(shaderSetting.ListItems[e.NewIndex]).String;
					}
				}
			};
			shaderValue.TextChanged += delegate(object sender, TextChangedEventArgs e)
			{
				// Empty text is ignored. The full name is composed as "EffectSetting.Child" and
				// sent only when the text differs from the stored value, so a value written into
				// the field by ShaderPanelUpdate is not sent back.
				if(App.sMapEffectManager.mCurrentEffect != null && e.NewText != "")
				{
					string settingName = App.sMapEffectManager.mCurrentEffect.SettingName;
					if(settingName != null)
					{
						settingName = settingName+"."+shaderSetting.ListItems[shaderSetting.SelectedIndex];
						string settingValue = TTScript.Get(settingName).String;
						if(settingValue != e.NewText)
						{
							// regenerate parameters
							string command = settingName+" "+e.NewText;
							App.sGlobalParser.Parse(command, true, false);
							App.sMapEffectManager.mCurrentEffect.ReadParams(true);
						}
					}
				}
			};
			shaderLog.ButtonAction += delegate(object sender, TouchEventArgs e)
			{
				if(App.sMapEffectManager.mCurrentEffect != null)
				{
					string settingName = App.sMapEffectManager.mCurrentEffect.SettingName;
					if(settingName != null)
					{
						TTSetting setting = TTScript.Get(settingName);
						// Logs the effect's whole setting subtree under its own name.
						setting.Log(settingName, 0);
					}
				}
			};
			shaderDisplayDistanceField.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sMapEffectManager.mDebugOverlayDistanceField = shaderDisplayDistanceField.Checked;
			};
		}

		/// <summary>
		/// Brings the shader panel in line with the manager. The effect list follows the manager's
		/// type. The mode list is rebuilt on a forced refresh, after an effect change, or when the
		/// selected mode differs. The setting list is rebuilt on a forced refresh or effect change;
		/// otherwise only its value is refreshed.
		/// </summary>
		public void ShaderPanelUpdate(bool forcedRefresh)
		{
			bool effectChange = false;
			if(shaderEffect.SelectedIndex != (int)App.sMapEffectManager.mMapEffectType)
			{
				shaderEffect.SelectedIndex = (int)App.sMapEffectManager.mMapEffectType;
				effectChange = true;
			}
			if(forcedRefresh || effectChange || (App.sMapEffectManager.mCurrentEffect != null && shaderMode.SelectedIndex != App.sMapEffectManager.mCurrentEffect.Mode))
			{
				// update mode list
				if(App.sMapEffectManager.mCurrentEffect != null)
				{
					PopulatePopupList(shaderMode, App.sMapEffectManager.mCurrentEffect.GetModes(), App.sMapEffectManager.mCurrentEffect.Mode);
				}
				else
				{
					shaderMode.ListItems.Clear();
				}
			}
			if(forcedRefresh || effectChange)
			{
				// update setting list
				int selectedIndex = effectChange ? 0 :  shaderSetting.SelectedIndex;
				shaderSetting.ListItems.Clear();
				if(App.sMapEffectManager.mCurrentEffect != null)
				{
					string settingName = App.sMapEffectManager.mCurrentEffect.SettingName;
					if(settingName != null)
					{
						TTSetting setting = TTScript.Get(settingName);
						PopulatePopupList(shaderSetting, setting.GetSettingNames(), selectedIndex);
						shaderValue.Text = setting.Get(shaderSetting.ListItems[selectedIndex]).String;
					}
				}
			}
			else
			{
				if(App.sMapEffectManager.mCurrentEffect != null)
				{
					string settingName = App.sMapEffectManager.mCurrentEffect.SettingName;
					if(settingName != null)
					{
						TTSetting setting = TTScript.Get(settingName);
						// Only a change in the number of children triggers repopulating; a list
						// with the same count is left as it is.
						if(setting.Count != shaderSetting.ListItems.Count)
						{
							PopulatePopupList(shaderSetting, setting.GetSettingNames(), shaderSetting.SelectedIndex);
						}
						string value = setting.Get(shaderSetting.ListItems[shaderSetting.SelectedIndex]).String;
						// The field is written only when it differs, so an unchanged value is not
						// reset on every call.
						if(shaderValue.Text != value)
						{
							shaderValue.Text = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Every handler addresses "Textures.Procedural.Game.&lt;selected texture&gt;" and builds
		/// that name again from the current list selections.
		/// </summary>
		private void TexturePanelInitialise()
		{
			textureTexture.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				textureValue.Text = "";
				// The value is cleared first, then the new texture's child names fill the setting
				// list with the first one selected, and the field shows that child's value.
				TTSetting mainTextures = TTScript.Get("Textures.Procedural.Game."+textureTexture.ListItems[e.NewIndex]);
				PopulatePopupList(textureSetting, mainTextures.GetSettingNames(), 0);
				textureValue.Text = mainTextures.Get(textureSetting.ListItems[0]).String;
				// When display is on, switching textures also switches the previewed texture.
				if(textureDisplay.Checked)
				{
					TTSetting setting = TTScript.Get("Textures.Procedural.Game."+textureTexture.ListItems[e.NewIndex]);
					App.sGame.DevPanelTextureDisplayTexture(setting);
				}
			};
			textureSetting.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				TTSetting mainTextures = TTScript.Get("Textures.Procedural.Game."+textureTexture.ListItems[textureTexture.SelectedIndex]);
				textureValue.Text = mainTextures.Get(textureSetting.ListItems[e.NewIndex]).String;
			};
			// Empty text is ignored. With texture "Rock", setting "Scale" and text "2", the
			// command becomes "Textures.Procedural.Game.Rock.Scale 2". It is sent only when the
			// text differs from the stored value.
			textureValue.TextChanged += delegate(object sender, TextChangedEventArgs e)
			{
				if(e.NewText != "")
				{
					string settingName = "Textures.Procedural.Game."+textureTexture.ListItems[textureTexture.SelectedIndex];
					TTSetting setting = TTScript.Get(settingName);
					string settingType = textureSetting.ListItems[textureSetting.SelectedIndex];
					string value = setting.Get(settingType).String;
					if(value != e.NewText)
					{
						settingName += "."+settingType+" "+e.NewText;
						App.sGlobalParser.Parse(settingName, true, false);
						// Refreshes the preview after the command, using the setting object
						// fetched before the parse.
						if(textureDisplay.Checked)
						{
							App.sGame.DevPanelTextureDisplayTexture(setting);
						}
					}
				}
			};
			textureLog.ButtonAction += delegate(object sender, TouchEventArgs e)
			{
				// Logs the selected texture's subtree, labelled with the texture's own name rather
				// than the full path.
				TTScript.Get("Textures.Procedural.Game."+textureTexture.ListItems[textureTexture.SelectedIndex]).Log(textureTexture.ListItems[textureTexture.SelectedIndex], 0);
			};
			// Ticking shows the selected texture; unticking passes null to clear the preview.
			textureDisplay.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				if(textureDisplay.Checked)
				{
					string settingName = "Textures.Procedural.Game."+textureTexture.ListItems[textureTexture.SelectedIndex];
					TTSetting setting = TTScript.Get(settingName);
					App.sGame.DevPanelTextureDisplayTexture(setting);
				}
				else
				{
					App.sGame.DevPanelTextureDisplayTexture(null);
				}
			};
			textureHighlightAlpha.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sGame.mPanelTextureHighlightAlpha = textureHighlightAlpha.Checked;
			};
			textureRebuildTextures.ButtonAction += delegate(object sender, TouchEventArgs e)
			{
				// Goes through ExecuteCommand rather than sGlobalParser.
				string command = "RebuildTextures";
				ExecuteCommand(command);
			};
		}

		/// <summary>
		/// Syncs the texture panel from "Textures.Procedural.Game". textureUpdate records any
		/// change to the texture list, the setting list or the value. Only when it is set is the
		/// preview pushed: the texture if display is ticked, otherwise null.
		/// </summary>
		public void TexturePanelUpdate(bool forcedRefresh)
		{
			// get texture list
			bool textureUpdate = false;
			TTSetting mainTextures = TTScript.Get("Textures.Procedural.Game");
			// Only a change in the number of textures triggers repopulating. In that case the list
			// restarts at index 0.
			if(mainTextures.Count != textureTexture.ListItems.Count)
			{
				PopulatePopupList(textureTexture, mainTextures.GetSettingNames(), 0);
				textureUpdate = true;
			}
			// get specific texture
			TTSetting texture = mainTextures.Get(textureTexture.ListItems[textureTexture.SelectedIndex]);
			// get texture type list
			if(forcedRefresh || textureUpdate)
			{
				// A new texture list restarts the setting list at 0; a forced refresh keeps the
				// current position.
				int selectedIndex = textureUpdate ? 0 : textureSetting.SelectedIndex;
				PopulatePopupList(textureSetting, texture.GetSettingNames(), selectedIndex);
				textureValue.Text = texture.Get(textureSetting.ListItems[selectedIndex]).String;
			}
			else
			{
				// Outside a forced refresh, a change in child count or in the value counts as an
				// update and also refreshes the preview.
				if(texture.Count != textureSetting.ListItems.Count)
				{
					PopulatePopupList(textureSetting, texture.GetSettingNames(), textureSetting.SelectedIndex);
					textureUpdate = true;
				}
				string value = texture.Get(textureSetting.ListItems[textureSetting.SelectedIndex]).String;
				if(textureValue.Text != value)
				{
					textureValue.Text = value;
					textureUpdate = true;
				}
			}
			if(textureUpdate)
			{
				if(textureDisplay.Checked)
				{
					App.sGame.DevPanelTextureDisplayTexture(texture);
				}
				else
				{
					App.sGame.DevPanelTextureDisplayTexture(null);
				}
			}
		}

		/// <summary>
		/// Fills the general panel's lists from the current game and player state, and connects
		/// each widget either to a parser command or to a debug option field.
		/// </summary>
		private void GeneralPanelInitialise()
		{
			// initialise general
			PopulatePopupList(generalUpdateMode, typeof(Game.DevExecutionStates), (int)App.sGame.mDevExecutionState);
			// Index 4 of this list is "1", so the speed list starts on normal speed.
			string[] speeds = {"0.04","0.1","0.25","0.5","1","2","4","8","16"};
			PopulatePopupList(generalSpeed, speeds, 4);
			// List positions are compared with enum values cast to int, so this relies on each
			// name's position matching its value.
			PopulatePopupList(generalPlayerPath, System.Enum.GetNames(typeof(Attributes.Types)), (int)App.sPlayerState.AttributeSpecialisation);
			List<string> levels = new List<string>();
			// One entry per level-up, "0" up to LevelUpCount-1, so a list position equals the
			// level number.
			for(int i=0; i<App.sLevelUpManager.LevelUpCount; i++)
			{
				levels.Add(i.ToString());
			}
			PopulatePopupList(generalPlayerLevel, levels.ToArray(), App.sPlayerState.LevelUpIndex);
			generalUpdateMode.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				App.sGame.mDevExecutionState = (Game.DevExecutionStates)e.NewIndex;
				App.sGame.NewExecutionState();
			};
			generalSpeed.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				// For example, picking "0.5" sends "Speed 0.5".
				string command = "Speed "+generalSpeed.ListItems[e.NewIndex];
				App.sGlobalParser.Parse(command, true, false);
			};
			// Turns off PlayerDebugLevelUp first, along with its checkbox. It returns when both
			// path and level already match the player state. Otherwise it sends "SetPlayerLevel
			// <path name>:<level>", for example ":3" for level 3.
			generalPlayerPath.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				// turn player debug off
				if(App.sPlayerState.m_PlayerDebugLevelUp)
				{
					App.sGlobalParser.Parse("PlayerDebugLevelUp False", true, false);
					generalDebugPlayer.Checked = false;
				}
				// only if different
				if(generalPlayerPath.SelectedIndex == (int)App.sPlayerState.AttributeSpecialisation && generalPlayerLevel.SelectedIndex == App.sPlayerState.LevelUpIndex)
				{
					return;
				}
				Attributes.Types path = (Attributes.Types)System.Enum.Parse(typeof(Attributes.Types), generalPlayerPath.ListItems[generalPlayerPath.SelectedIndex]);
				int level;
				// If parsing fails, level stays 0.
				int.TryParse(generalPlayerLevel.ListItems[generalPlayerLevel.SelectedIndex], out level);
				string command = "SetPlayerLevel "+System.Enum.GetName(typeof(Attributes.Types), path)+":"+level.ToString();
				App.sGlobalParser.Parse(command, true, false);
			};
			// Same logic as the path handler, so a change in either list sends the combined path
			// and level command.
			generalPlayerLevel.SelectionChanged += delegate(object sender, PopupSelectionChangedEventArgs e)
			{
				// turn player debug off
				if(App.sPlayerState.m_PlayerDebugLevelUp)
				{
					App.sGlobalParser.Parse("PlayerDebugLevelUp False", true, false);
					generalDebugPlayer.Checked = false;
				}
				// only if different
				if(generalPlayerPath.SelectedIndex == (int)App.sPlayerState.AttributeSpecialisation && generalPlayerLevel.SelectedIndex == App.sPlayerState.LevelUpIndex)
				{
					return;
				}
				Attributes.Types path = (Attributes.Types)System.Enum.Parse(typeof(Attributes.Types), generalPlayerPath.ListItems[generalPlayerPath.SelectedIndex]);
				int level;
				int.TryParse(generalPlayerLevel.ListItems[generalPlayerLevel.SelectedIndex], out level);
				string command = "SetPlayerLevel "+System.Enum.GetName(typeof(Attributes.Types), path)+":"+level.ToString();
				App.sGlobalParser.Parse(command, true, false);
			};
			// Places the player at the world position under screen point zero. A live ship is
			// moved and its bounding region recalculated. A dead ship is trashed, a new
			// "PlayerShip" is created and activated there, the player state respawns, and debug
			// level-up is turned back on if it was on.
			generalRespawnPlayer.ButtonAction += delegate(object sender, TouchEventArgs e)
			{
				// Read before Respawn so the flag can be applied again afterwards.
				bool debugLevelUp = App.sPlayerState.m_PlayerDebugLevelUp;
				ZalsaLix.Vector2 touchPosition = App.sGame.mCamera.ScreenToWorld(ZalsaLix.Vector2.zero);
				if(App.sGame.mPlayerShip.IsAlive)
				{
					App.sGame.mPlayerShip.mPosition = touchPosition;
					App.sGame.mPlayerShip.RecalculateBoundingRegion();
				}
				else
				{
					App.sGame.mPlayerShip.Trash();
					App.sGame.mPlayerShip = (PlayerShip)App.sMobManager.Create("PlayerShip");;
					App.sGame.mPlayerShip.Activate(touchPosition);
					App.sPlayerState.Respawn();
					if(debugLevelUp)
					{
						App.sGlobalParser.Parse("PlayerDebugLevelUp True", true, false);
					}
				}
			};
			generalKillPlayer.ButtonAction += delegate(object sender, TouchEventArgs e)
			{
				App.sGame.mPlayerShip.Die(false, true, false);
			};
			generalDebugPlayer.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				// bool.ToString gives "True" or "False", which makes the same command form the
				// lists use.
				string command = "PlayerDebugLevelUp "+((CheckBox)sender).Checked.ToString();
				App.sGlobalParser.Parse(command, true, false);
			};
			// debug render options
			generalRenderEnabled.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				// Each render checkbox maps one-to-one onto an App.sDebugRenderOptions field, read
				// from the sender's Checked state.
				App.sDebugRenderOptions.Enabled = ((CheckBox)sender).Checked;
			};
			generalFlora.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Flora = ((CheckBox)sender).Checked;
			};
			generalEntities.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Entities = ((CheckBox)sender).Checked;
			};
			generalVehicles.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Vehicles = ((CheckBox)sender).Checked;
			};
			generalSteerings.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Steerings = ((CheckBox)sender).Checked;
			};
			generalEnemies.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Enemies = ((CheckBox)sender).Checked;
			};
			generalExplosives.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Explosives = ((CheckBox)sender).Checked;
			};
			generalPlayer.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Player = ((CheckBox)sender).Checked;
			};
			generalColonies.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Colonies = ((CheckBox)sender).Checked;
			};
			generalClipRegions.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.ClipRegions = ((CheckBox)sender).Checked;
			};
			generalCollisionRegions.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.CollisionRegions = ((CheckBox)sender).Checked;
			};
			generalTouchRegions.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.TouchRegions = ((CheckBox)sender).Checked;
			};
			generalDrawMetrics.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.DrawMetrics = ((CheckBox)sender).Checked;
			};
			generalMarkersOnly.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.MarkersOnly = ((CheckBox)sender).Checked;
			};
			generalArtifacts.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Artifacts = ((CheckBox)sender).Checked;
			};
			generalVortices.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugRenderOptions.Vortices = ((CheckBox)sender).Checked;
			};
			generalPlayerInvulnerable.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				// These three checkboxes set App.sDebugGameOptions fields in the same way.
				App.sDebugGameOptions.PlayerInvulnerable = ((CheckBox)sender).Checked;
			};
			generalPeacetime.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugGameOptions.Peacetime = ((CheckBox)sender).Checked;
			};
			generalUnlockAllLevels.CheckedChanged += delegate(object sender, TouchEventArgs e)
			{
				App.sDebugGameOptions.UnlockAllLevels = ((CheckBox)sender).Checked;
			};
			// Text that fails to parse gives 0, which is clamped to 0.01. A value outside 0.01 to
			// 0.1 is clamped, and the field is rewritten to show the stored value, so "0.5"
			// becomes "0.1".
			generalPadSensitivity.TextChanged += delegate(object sender, TextChangedEventArgs e)
			{
				try
				{
					float val;
					float.TryParse(e.NewText, out val);
					App.sPlayerState.VirtualPadSize = TTMathf.Clamp(val, 0.01f, 0.1f);
					if(val != App.sPlayerState.VirtualPadSize)
					{
						generalPadSensitivity.Text = App.sPlayerState.VirtualPadSize.ToString();
					}
				}
				catch(Exception){}
			};
			// Same parse, clamp and write-back scheme as pad sensitivity, with a range of 0.01 to
			// 0.4.
			generalPadDeadZone.TextChanged += delegate(object sender, TextChangedEventArgs e)
			{
				try
				{
					float val;
					float.TryParse(e.NewText, out val);
					App.sPlayerState.VirtualPadDeadZone = TTMathf.Clamp(val, 0.01f, 0.4f);
					if(val != App.sPlayerState.VirtualPadDeadZone)
					{
						generalPadDeadZone.Text = App.sPlayerState.VirtualPadDeadZone.ToString();
					}
				}
				catch(Exception){}
			};
		}
	}
}
