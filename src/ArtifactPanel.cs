/*
 * Runs a full-screen artifact screen: 13 selectable artifacts sit on a ring around the player
 * ship, and the player equips collected ones into player-state slots. Show pauses the game, fades
 * the panel in, snapshots the current slot contents and builds the ship sprite; Update drives the
 * fade, and once an OK-triggered fade-out completes it unpauses and releases that sprite.
 * OnMessage turns touches into a selected index and key codes into equip, unequip or commit
 * actions, each followed by the Update* refresh methods that set button visibility, info text and
 * per-selection flags. On OK the snapshot is diffed against the live slots to unequip and equip
 * through PlayerState. Create must run before Show, because Show and the refresh methods look up
 * the components and selections Create builds.
 */
using ZalsaLix;
using Tuna;
using System;
using D = GuiDefinitions.Defs;

public class ArtifactPanel : GuiPanel
{
	/// <summary>
	/// Height of the dark info backdrop drawn behind the text area in Render.
	/// </summary>
	const float InfoAreaHeight							= 0.6f;

	bool m_Exit											= false;
	/// <summary>
	/// Drives the panel Alpha each frame; Update reads its completion state to enable input after
	/// fading in or deactivate the panel after fading out.
	/// </summary>
	ZalsaLix.FadeHelper m_Fade							= new ZalsaLix.FadeHelper(
															ZalsaLix.FadeHelper.Transition.EaseOut, 
															ZalsaLix.FadeHelper.Transition.EaseIn, 
															0.75f);

	SelectionManager m_PlayerSelections					= null;
	/// <summary>
	/// Slot contents captured in Activate, compared against the live slots when OK is pressed so
	/// only changed slots are unequipped or equipped.
	/// </summary>
	string[]  m_LastArtifactsEquipped					= new string[5];
	/// <summary>
	/// Replaced by PlayerState.MaxArtifactSlots in Activate; limits how many slots Render draws and
	/// how many artifacts may be equipped.
	/// </summary>
	int m_MaxActiveSlots								= 5;
	/// <summary>
	/// Index 0..12 into m_HudSelections, or -1 when nothing is selected (set by Show).
	/// </summary>
	int m_SelectedArtifact								= 0;
	/// <summary>
	/// Measured in full turns, as fed to RotatePoint; it grows without wrapping, which is harmless
	/// because the angle is periodic.
	/// </summary>
	float m_RotationAnim								= 0.0f;

	/// <summary>
	/// Exists only between Activate and the end of an OK exit; RenderShip skips drawing while it is
	/// null.
	/// </summary>
	SpriteInstance m_ShipSpriteInstance					= null;
	/// <summary>
	/// Holds the same 13 objects added to m_PlayerSelections, kept in index order so index k
	/// matches artifact enum value k+1.
	/// </summary>
	private HudSelection[] m_HudSelections				= new HudSelection[13];

	public ArtifactPanel()
		: base(13)
	{
	}

	public override void Update(float time)
	{
		base.Update(time);
		m_Fade.Update(time);
		Alpha = m_Fade.Alpha();
		
		// At 0.05 turns per time unit the empty-slot markers complete one revolution every 20 time
		// units.
		m_RotationAnim += 0.05f * time;

		// Every selection is ticked each frame, so CreateSelections must have filled the array
		// before the first Update.
		for(int s=0;s<13;s++)
		{
			m_HudSelections[s].Update(time, null);
		}

		// Play fade animation while going in or out, enable/disable accordingly at end
		if(m_Fade.IsComplete())
		{
			if(m_Fade.IsFadingIn()) // Just showing
			{
				Disabled = false;
			}
			else if(m_Fade.IsFadingOut()) // Just hidden
			{
				// Deactivates the panel whenever a fade-out finishes, whatever triggered it.
				Active = false;

				// m_Exit is set only by the OK handler, so only that path unpauses the game and
				// drops the ship sprite here.
				if(m_Exit)
				{
					if(App.sGame != null)
					{
						App.sGame.UnpauseGame();
					}

					// Clearing the instance stops RenderShip drawing; Activate builds a fresh one
					// on the next Show.
					m_ShipSpriteInstance = null;

					m_Exit = false;
				}
			}
		}
	}

	public override void Render(GuiComponent parent)
	{
		base.Render(parent);

		// Backdrops
		App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
		
		// Left section backdrop
		App.sDrawing.RectColLR(
			74,
			Rect.Position + new ZalsaLix.Vector2(0.275f, 0.1f),
			0.55f,
			0.1f,
			new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 0.5f*Alpha),
			new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 0.0f));

		// Dark backdrop behind the info text, fading horizontally from half opacity to
		// transparent.
		App.sDrawing.RectColLR(
			74,
			Rect.Position + new ZalsaLix.Vector2(0.275f, 0.5f),
			0.55f,
			InfoAreaHeight,
			new ZalsaLix.Color(0.0f, 0.0f, 0.0f, 0.5f*Alpha),
			new ZalsaLix.Color(0.0f, 0.0f, 0.0f, 0.0f));



		// Centre point for hexagon
		ZalsaLix.Vector2 center_of_screen						= new ZalsaLix.Vector2(0.69f, 0.52f);

		//// Ship backdrop ////
		const float shiphex_radius								= 0.1f;

		// Player ship
		RenderShip(center_of_screen);

		// Backdrop for ship
		ZalsaLix.Color shiphex_col								= new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 1.0f*Alpha);
		// Ship hexagon drawn after RenderShip, centred on the same ring centre the selections use.
		App.sDrawing.Sprite(
			78, 
			Drawing.DrawTypes.RotateCenterHotspot, 
			center_of_screen, 
			0.0f, 
			shiphex_radius,
			(float)(shiphex_radius*2.0f),
			shiphex_col, 
			shiphex_col, 
			0.0f);

		// CHEAT - use hud selection hexagon visuals for artifact slots
		for(int s=0;s<13;s++)
		{
			// The 13 selections draw their own hexagons at the ring positions set in
			// CreateSelections.
			m_HudSelections[s].Render();
		}
		

		
		// Backdrop for selected artifact
		App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
		const float artbackhex_radius							= 0.15f;
		
		// Highlight only when something is selected; -1 means no selection.
		if(m_SelectedArtifact != -1)
		{
			// Same ring maths as CreateSelections (index/13 of a turn, radius 0.375), so the
			// highlight lands exactly under the chosen selection.
			Vector2 offset											= RotatePoint((1.0f/13.0f)*(float)(m_SelectedArtifact));
			Vector2 offset_position									= center_of_screen+offset*0.375f;

			
			ZalsaLix.Color artbackhex_col							= new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 0.85f*Alpha);
			App.sDrawing.Sprite(
				74, 
				Drawing.DrawTypes.RotateCenterHotspot, 
				offset_position, 
				0.0f, 
				artbackhex_radius,
				(float)(artbackhex_radius*2.0f),
				artbackhex_col, 
				artbackhex_col, 
				0.0f);
		}
		
		
		

		//// Artifact slot backdrops ////

		App.sDrawing.SetLayer(Drawing.Layers.Gui);
		
		// a is the fixed line start at the ship; b is set per slot to the marker position the line
		// runs to.
		ZalsaLix.Vector2 a										= center_of_screen;
		ZalsaLix.Vector2 b;
		
		float artslot_radius;
		
		float aspect_drawing									= App.sDisplaySettings.AspectRatio();

		ZalsaLix.Color artslot_normal							= new ZalsaLix.Color(0.7f, 1.0f, 0.7f, 1.0f*Alpha);
		ZalsaLix.Color artslot_locked							= new ZalsaLix.Color(1.0f, 0.3f, 0.3f, 1.0f*Alpha);

		// One marker and one connecting line per active player slot.
		for(int j=0;j<m_MaxActiveSlots;j++)
		{
			string artifact_name								= App.sPlayerState.GetArtifactSlot(j);

			Artifact artifact;
			App.sArtifactManager.GetArtifact(artifact_name, out artifact);

			// A filled slot draws its marker over that artifact's ring position; an empty slot
			// draws a small marker on an inner ring of radius 0.15.
			if(artifact != null) // Slot filled
			{
				// Be consistent with how the artifact panel defines its slots positions
				artslot_radius									= 0.08f;

				// Enum value minus one gives the ring index, matching CreateSelections where
				// selection k holds value k+1; for example value 3 gives index 2 and 2/13 of a
				// turn.
				Artifact.ArtifactTypes type_flag				= (Artifact.ArtifactTypes)Enum.Parse(typeof(Artifact.ArtifactTypes), artifact_name);
				Vector2 offset									= RotatePoint((1.0f/13.0f)*((int)type_flag-1));
				Vector2 offset_position							= center_of_screen+offset*0.375f;

				ZalsaLix.Color artslot_col						= artslot_normal;

				// Artifacts whose Equippable flag is false are tinted red to show they cannot be
				// removed.
				if(!IsArtifactEquippedSlotEditable(artifact_name))
				{
					artslot_col									= artslot_locked;
				}

				App.sDrawing.Sprite(
					78, 
					Drawing.DrawTypes.RotateCenterHotspot, 
					offset_position, 
					0.0f, 
					artslot_radius,
					(float)(artslot_radius*2.0f),
					artslot_col, 
					artslot_col, 
					0.0f);

				b												= offset_position;
			}
			else // Empty slot
			{
				artslot_radius									= 0.04f;
				// Empty markers are spread evenly and orbit with m_RotationAnim; with 5 slots,
				// slot 2 sits at 0.4 turns plus the current animation offset.
				Vector2 offset									= RotatePoint((1.0f/m_MaxActiveSlots)*(float)(j)+m_RotationAnim);
				Vector2 offset_position							= center_of_screen+offset*0.15f;

				ZalsaLix.Color artslot_col						= new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 1.0f*Alpha);

				App.sDrawing.Sprite(
					79, 
					Drawing.DrawTypes.RotateCenterHotspot, 
					offset_position, 
					0.0f, 
					artslot_radius,
					(float)(artslot_radius*2.0f),
					artslot_col, 
					artslot_col, 
					0.0f);

				b												= offset_position;
			}

			// Normalise direction vectors in pixel space (rather than normalised coords) to ensure all lines are of uniform length on screen
			ZalsaLix.Vector2 a_to_b									= b-a;
			// Stretching x by the aspect ratio before normalising makes the unit length uniform on
			// screen; for a_to_b (0.1, 0.1) and aspect 2 this gives (0.2, 0.1), normalised (0.894,
			// 0.447), then x back to 0.447.
			a_to_b.x												*= aspect_drawing;
			a_to_b.Normalize();
			a_to_b.x												/= aspect_drawing;

			ZalsaLix.Vector2 b_to_a									= a-b;
			b_to_a.x												*= aspect_drawing;
			b_to_a.Normalize();
			b_to_a.x												/= aspect_drawing;

			// Add some manual padding to gap in normalised space
			ZalsaLix.Vector2 point_a								= a + a_to_b*shiphex_radius*0.75f;
			ZalsaLix.Vector2 point_b								= b + b_to_a*artslot_radius*0.75f;

			ZalsaLix.Color a_to_b_col								= new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 1.0f*Alpha);

			// Lines to filled slots take the slot's green or red tint; lines to empty slots stay
			// white.
			if(artifact != null)
			{
				a_to_b_col											= artslot_normal;
				if(!IsArtifactEquippedSlotEditable(artifact_name))
				{
					a_to_b_col										= artslot_locked;
				}
			}
			

			// Draw maintains thickness regardless of depth, aspect or view position/angle.
			// Despite lines appearing to connect, all lines on this element should have their own draw calls, otherwise junction's flicker differently.
			App.sDrawing.DebugLine(
				point_a,
				point_b,
				8.0f,
				a_to_b_col,
				new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 1.0f*Alpha),
				Drawing.CoordSystems.Normalised);
		}

		
	}

	void RenderShip(ZalsaLix.Vector2 pos)
	{		
		// Nothing is drawn unless Activate has created the ship instance.
		if(m_ShipSpriteInstance != null)
		{
			float aspect = App.sDisplaySettings.AspectRatio();

			App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);

			// Small downward nudge applied to the local copy of the position only.
			pos.y -= 0.005f;

			m_ShipSpriteInstance.Render(
				pos, 
				0.0125f * App.sResourceManager.mSpriteToDisplayScaler, 
				0.0f, 
				Alpha, 
				aspect);
		}
	}

	public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
	{
		// Prevent interaction while scrolling
		if(Disabled)
		{
			// Disabled is set by Hide and cleared in Update once a fade-in completes, so input is
			// ignored while fading out or before fade-in finishes.
			return false;
		}

		// Give buttons, etc, a chance to handle first
		if(base.OnMessage(msg, x, y, value))
		{
			return true;
		}

		// Default handling

		switch(msg) // Mouse & Touch
		{
			case GuiSystem.MessageType.TouchDown:
			{
				// Hit-tests only interface-element selections; every selection added in
				// CreateSelections is a HudArtifactEquip, so the cast below holds.
				HudSelection hudel = m_PlayerSelections.GetAt(new ZalsaLix.Vector2(x, y), Selection.Types.InterfaceElement) as HudSelection;
				
				if(hudel != null)
				{
					HudArtifactEquip art_equip = (HudArtifactEquip)hudel;

					// Touching an uncollected artifact still consumes the event but leaves the
					// selection unchanged.
					if(art_equip.IsCollected())
					{
						// ID was set to the ring index in CreateSelections, so it indexes
						// m_HudSelections directly.
						m_SelectedArtifact		= hudel.ID;
						UpdateSelectedMenu();
						UpdateSelectedArtifact();
						UpdateArtifacts();
					}
					
					return true;
				}
			}
			// Touch events fall through to the keyboard switch, which ignores them, and end with a
			// false result.
			break;
		}

		switch(msg) // Keyboard/controller
		{				
			case GuiSystem.MessageType.KeyDown:				
			{
				// For key messages value carries a control ID, compared against the panel's button
				// IDs.
				switch((int)value)
				{
					case (int)D.GUI_ID_BUTTON_GENERIC_OK:
					{
						// Pause, Options -> exit

						for(int su=0;su<5;su++)
						{
							// First pass: any artifact that was in a slot at open time but has
							// since been replaced or removed is unequipped; unchanged slots are
							// skipped.
							if(m_LastArtifactsEquipped[su] != "" && (m_LastArtifactsEquipped[su] != App.sPlayerState.GetArtifactSlot(su)))
							{
								App.sPlayerState.UnequipArtifact(m_LastArtifactsEquipped[su]);
							}
						}
						
						for(int s=0;s<5;s++)
						{
							// Second pass, after all unequips: each slot whose current artifact
							// differs from the snapshot is equipped, e.g. snapshot "X" now "Y"
							// gives Unequip X then Equip Y.
							if(App.sPlayerState.GetArtifactSlot(s) != "" && (m_LastArtifactsEquipped[s] != App.sPlayerState.GetArtifactSlot(s)))
							{
								App.sPlayerState.EquipArtifact(App.sPlayerState.GetArtifactSlot(s));
							}
						}
						
						// NOTE - required to ensure proper persistence over multiple sessions
						App.sStateManager.Set(StateManager.StateID.PlayerArtifactsEquipped, true);
						// One availability flag per slot, true when that slot holds any name.
						App.sStateManager.Set(StateManager.StateID.PlayerArtifact1Available, (App.sPlayerState.GetArtifactSlot(0) != ""));
						App.sStateManager.Set(StateManager.StateID.PlayerArtifact2Available, (App.sPlayerState.GetArtifactSlot(1) != ""));
						App.sStateManager.Set(StateManager.StateID.PlayerArtifact3Available, (App.sPlayerState.GetArtifactSlot(2) != ""));
						App.sStateManager.Set(StateManager.StateID.PlayerArtifact4Available, (App.sPlayerState.GetArtifactSlot(3) != ""));
						App.sStateManager.Set(StateManager.StateID.PlayerArtifact5Available, (App.sPlayerState.GetArtifactSlot(4) != ""));
						
						// Hide starts the fade-out; m_Exit makes Update unpause the game and
						// release the ship sprite once that fade completes.
						Hide();
						m_Exit			= true;
					}
					return true;
						
					case (int)D.GUI_ID_BUTTON_ARTIFACT_EQUIP:
					{
						// Equip only edits the live slots; nothing is committed to the player
						// until OK. A false result (no empty slot) still refreshes the buttons.
						EquipArtifact(m_SelectedArtifact);

						UpdateDoneButton();
						UpdateSelectedMenu();
						UpdateArtifacts();
					}
					return true;
						
					case (int)D.GUI_ID_BUTTON_ARTIFACT_UNEQUIP:
					{
						// Clears the slot holding the selected artifact; the selection itself is
						// unchanged, so the info text is not refreshed.
						UnequipArtifact(m_SelectedArtifact);

						UpdateDoneButton();
						UpdateSelectedMenu();
						UpdateArtifacts();
					}
					return true;

					default:
						break;
				}
			}
			break;

			default:
				break;
		}

		// Messages not handled above are left for other panels.
		return false;
	}

	public void Create()
	{
		// Layout values come from script settings: shared menu defaults plus this panel's own
		// section.
		TTSetting defaults		= TTScript.Get("MenuManager.Defaults");
		TTSetting settings		= TTScript.Get("MenuManager.Artifact");

		float button_w			= defaults.Get("MenuButtonWidth").Real;
		float button_h			= defaults.Get("MenuButtonHeight").Real;
		float button_font		= defaults.Get("MenuButtonFontSize").Real;
		float title_font		= defaults.Get("TitleFontSize").Real;
		float ygutter			= defaults.Get("MenuYGutter").Real;
		float edgegutter		= defaults.Get("MenuEdgeGutter").Real;
		
		float info_font			= settings.Get("BodyFontSize").Real;
		float sprite_scale		= settings.Get("SpriteScale").Real;

		// The panel covers the whole normalised screen, which the hard-coded positions in Render
		// and CreateSelections assume.
		Rect					= new GuiRect(0, 0, 1, 1, false);

		App.sGuiSystem.Add(this);

		// Starts inactive; Show activates it.
		Active					= false;
		Visible					= true;

		float aspect			= App.sDisplaySettings.AspectRatio();

		GuiText guitext;

		// Description text
		ZalsaLix.Vector2 gui_pos	= new ZalsaLix.Vector2(0.02f, 0.05f);
		guitext						= AddComponent("GuiText", (int)D.GUI_ID_TEXT_ARTIFACT_TITLE, true, true) as GuiText;
		guitext.Rect				= new GuiRect(gui_pos.x, gui_pos.y, 0.96f, 0.1f, false);
		guitext.Label				= App.sLocale.GetText("TEXT_ARTIFACTMENU_TITLE");
		guitext.LabelSize			= title_font;
		guitext.Colour				= ZalsaLix.Color.white;
		guitext.Justify				= GuiJustify.Left | GuiJustify.Middle;

		// Subtitle
		gui_pos						= new ZalsaLix.Vector2(0.12f, 0.2f);
		guitext						= AddComponent("GuiText", (int)D.GUI_ID_TEXT_ARTIFACT_INFO_TITLE, true, true) as GuiText;
		guitext.Rect				= new GuiRect(gui_pos.x, gui_pos.y, 0.35f, 0.18f, false);
		guitext.LabelSize			= title_font;
		guitext.Colour				= ZalsaLix.Color.white;
		guitext.Justify				= GuiJustify.Left | GuiJustify.Middle;

		// Main info body text
		gui_pos						= new ZalsaLix.Vector2(0.02f, 0.38f);
		GuiTextScroll guitextscroll	= AddComponent("GuiTextScroll", (int)D.GUI_ID_TEXT_ARTIFACT_INFO_BODY, true, true) as GuiTextScroll;
		guitextscroll.Rect			= new GuiRect(gui_pos.x, gui_pos.y, 0.4f, 0.29f, false);
		guitextscroll.LabelSize		= info_font;
		guitextscroll.Colour		= ZalsaLix.Color.white;
		

		// Menu buttons
	
		float tofs;

		{
			GuiButton guibutton;

			tofs					= -1.0f;

			guibutton				= AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_GENERIC_OK, true, true) as GuiButton;
			// Widths are divided by the aspect ratio to keep button proportions steady across
			// displays; the OK button is half the standard width.
			guibutton.Rect			= new GuiRect(0, 0, button_w*0.5f/aspect, button_h, false);
			guibutton.Label			= App.sLocale.GetText("TEXT_ARTIFACTMENU_OK");
			guibutton.LabelSize		= button_font;
			guibutton.Animation.Relative = new ZalsaLix.Vector2(tofs, 0.0f);
			guibutton.Animated		= true;

			// A bit of a hack, but I don't know how best to extend the system to cover this
			LayoutControlsVertically((int)D.GUI_ID_BUTTON_GENERIC_OK, (int)D.GUI_ID_BUTTON_GENERIC_OK, new ZalsaLix.Vector2(0,edgegutter), ygutter, GuiAnchor.Left|GuiAnchor.Bottom);

			tofs					= -1.0f;

			guibutton				= AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_ARTIFACT_EQUIP, true, true) as GuiButton;
			guibutton.Rect			= new GuiRect(0, 0, button_w/aspect, button_h, false);
			guibutton.Label			= App.sLocale.GetText("TEXT_ARTIFACTMENU_EQUIP");
			guibutton.LabelSize		= button_font;
			guibutton.Animation.Relative = new ZalsaLix.Vector2(tofs, 0.0f);
			guibutton.Animated		= true;
			
			guibutton.SelectedColour		= new ZalsaLix.Color(0.44f, 0.64f, 0.50f, 0.6f);
			guibutton.UnselectedColour		= new ZalsaLix.Color(0.44f, 0.64f, 0.50f, 1.0f);
			guibutton.DisabledColour		= new ZalsaLix.Color(0.44f, 0.64f, 0.50f, 1.0f);

			// Equip, Unequip, Locked and Full are all laid out at the same position;
			// UpdateSelectedMenu animates at most one of them in at a time.
			LayoutControlsVertically((int)D.GUI_ID_BUTTON_ARTIFACT_EQUIP, (int)D.GUI_ID_BUTTON_ARTIFACT_EQUIP, new ZalsaLix.Vector2(0,0.68f), ygutter, GuiAnchor.Left);

			guibutton				= AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_ARTIFACT_UNEQUIP, true, true) as GuiButton;
			guibutton.Rect			= new GuiRect(0, 0, button_w/aspect, button_h, false);
			guibutton.Label			= App.sLocale.GetText("TEXT_ARTIFACTMENU_UNEQUIP");
			guibutton.LabelSize		= button_font;
			guibutton.Animation.Relative = new ZalsaLix.Vector2(tofs, 0.0f);
			guibutton.Animated		= true;

			guibutton.SelectedColour		= new ZalsaLix.Color(0.44f, 0.64f, 0.50f, 0.6f);
			guibutton.UnselectedColour		= new ZalsaLix.Color(0.44f, 0.64f, 0.50f, 1.0f);
			guibutton.DisabledColour		= new ZalsaLix.Color(0.44f, 0.64f, 0.50f, 1.0f);

			LayoutControlsVertically((int)D.GUI_ID_BUTTON_ARTIFACT_UNEQUIP, (int)D.GUI_ID_BUTTON_ARTIFACT_UNEQUIP, new ZalsaLix.Vector2(0,0.68f), ygutter, GuiAnchor.Left);

			guibutton				= AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_ARTIFACT_LOCKED, true, true) as GuiButton;
			guibutton.Rect			= new GuiRect(0, 0, button_w/aspect, button_h, false);
			guibutton.Label			= App.sLocale.GetText("TEXT_ARTIFACTMENU_LOCKED");
			guibutton.LabelSize		= button_font;
			guibutton.Animation.Relative = new ZalsaLix.Vector2(tofs, 0.0f);
			guibutton.Animated		= true;
			// Locked and Full are permanently disabled indicators, never pressable.
			guibutton.Disabled		= true;

			guibutton.SelectedColour		= new ZalsaLix.Color(0.64f, 0.20f, 0.20f, 1.0f);
			guibutton.UnselectedColour		= new ZalsaLix.Color(0.64f, 0.20f, 0.20f, 1.0f);
			guibutton.DisabledColour		= new ZalsaLix.Color(0.64f, 0.20f, 0.20f, 1.0f);

			LayoutControlsVertically((int)D.GUI_ID_BUTTON_ARTIFACT_LOCKED, (int)D.GUI_ID_BUTTON_ARTIFACT_LOCKED, new ZalsaLix.Vector2(0,0.68f), ygutter, GuiAnchor.Left);

			guibutton				= AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_ARTIFACT_FULL, true, true) as GuiButton;
			guibutton.Rect			= new GuiRect(0, 0, button_w/aspect, button_h, false);
			guibutton.Label			= App.sLocale.GetText("TEXT_ARTIFACTMENU_FULL");
			guibutton.LabelSize		= button_font;
			guibutton.Animation.Relative = new ZalsaLix.Vector2(tofs, 0.0f);
			guibutton.Animated		= true;
			guibutton.Disabled		= true;

			guibutton.SelectedColour		= new ZalsaLix.Color(0.64f, 0.20f, 0.20f, 1.0f);
			guibutton.UnselectedColour		= new ZalsaLix.Color(0.64f, 0.20f, 0.20f, 1.0f);
			guibutton.DisabledColour		= new ZalsaLix.Color(0.64f, 0.20f, 0.20f, 1.0f);

			LayoutControlsVertically((int)D.GUI_ID_BUTTON_ARTIFACT_FULL, (int)D.GUI_ID_BUTTON_ARTIFACT_FULL, new ZalsaLix.Vector2(0,0.68f), ygutter, GuiAnchor.Left);
		}

		{
			ZalsaLix.Vector2 pos						= new ZalsaLix.Vector2(0.02f+(0.06f/aspect), 0.26f);		
			pos.y										+= 0.03f;

			GuiSprite guisprite							= AddComponent("GuiSprite", (int)D.GUI_ID_SPRITE_ARTIFACT_INFO_ICON, true, true) as GuiSprite;
			// Icon width is aspect-corrected like the buttons so the square icon keeps its shape.
			guisprite.Rect								= new GuiRect(pos.x, pos.y, 0.12f/aspect, 0.12f, true);
			// Empty until UpdateSelectedArtifact assigns the selected artifact's sprite.
			guisprite.SetSprite("");
			guisprite.SetSpriteScale((sprite_scale));
		}

		// Initialise the player 13 selections is a part of this panel
		CreateSelections();
	}

	void CreateSelections()
	{
		// Player hud
		m_PlayerSelections = new SelectionManager();
		// Builds 13 ring selections, one per artifact enum value k+1, each with ID k so touch
		// results map straight to indices.
		for(int k=0;k<13;k++)
		{
			HudSelection sel;
			sel										= new HudArtifactEquip();
			sel.Type								= Selection.Types.InterfaceElement;
			sel.ID									= k;

			HudArtifactEquip engage_sel				= (HudArtifactEquip)sel;
			ZalsaLix.Vector2 offset					= RotatePoint((1.0f/13.0f)*(float)(k));
			// This literal centre must stay equal to center_of_screen in Render, or hit areas and
			// drawn hexagons drift apart.
			engage_sel.m_Position					= new ZalsaLix.Vector2(0.69f, 0.52f)+offset*0.375f;
			engage_sel.m_Radius						= 0.06f;

			// CHEAT - use hud selection hexagon visuals for artifact slots
			m_HudSelections[k]						= sel;
			
			// Registering with the manager makes the selection reachable by the hit-test in
			// OnMessage.
			m_PlayerSelections.Add(sel);

			// CHEAT - use hud selection hexagon visuals for artifact slots
			m_HudSelections[k].Initialise();
		}
	}

	void ActivateSelections()
	{
		for(int k=0;k<13;k++)
		{
			HudSelection hudsel						= m_HudSelections[k];
			HudArtifactEquip sel					= (HudArtifactEquip)hudsel;

			// Selection k counts as collected when the name of enum value k+1 appears in the
			// player's collected list.
			string validArtifact					= App.sPlayerState.mCollectedArtifactNames.Find(item => item == ((Artifact.ArtifactTypes)(k+1)).ToString());

			sel.ArtifactSpriteSetup(true, !string.IsNullOrEmpty(validArtifact));

			// CHEAT - use hud selection hexagon visuals for artifact slots
			hudsel.m_SpriteName						= "";
			// The sprite name is cleared before Reset so the selection shows only its hexagon.
			hudsel.Reset();
		}
	}

	ZalsaLix.Vector2 RotatePoint(float normalised_angle)
	{
		float aspect							= App.sDisplaySettings.AspectRatio();

		// Angle 0 maps to (0, -1); the rotation runs from there.
		ZalsaLix.Vector2 point					= new ZalsaLix.Vector2(0.0f, -1.0f);
		ZalsaLix.Vector2 transformed_point;
		
		// normalised_angle is in full turns, so 0.25 becomes pi/2 and gives cos 0, sin 1, rotating
		// (0, -1) to (1, 0).
		float angle								= normalised_angle*(float)(Math.PI*2.0f);
		float cos = TTMathf.Cos(angle);
		float sin = TTMathf.Sin(angle);

		transformed_point.x						= cos*point.x-sin*point.y;
		transformed_point.y						= sin*point.x+cos*point.y;

		// Dividing x by the aspect keeps the ring circular on screen; with aspect 16/9 the point
		// (1, 0) becomes (0.5625, 0).
		transformed_point.x						/= aspect;

		return transformed_point;
	}

	public void Show()
	{
		In();
		m_Fade.FadeIn();
		// Alpha is copied now so the first frame renders at the fade's starting value.
		Alpha							= m_Fade.Alpha();
		Active							= true;
		
		if(App.sGame != null)
		{
			App.sGame.PauseGame();
		}
		
		App.sGuiBGFade.FadeIn();
		
		// Cleared before Activate so the refreshes show the hint text and no action button.
		m_SelectedArtifact				= -1;

		Activate();

		for(int k=0;k<13;k++)
		{
			m_HudSelections[k].Show();
		}
	}

	public void Hide()
	{
		for(int k=0;k<13;k++)
		{
			m_HudSelections[k].Hide();
		}

		Out();
		m_Fade.FadeOut();
		// Blocks input for the whole fade-out.
		Disabled						= true;
		
		App.sGuiBGFade.FadeOut();
	}

	// On-activate of the ArtifactMenu panel
	private void Activate()
	{
		// Builds a ship sprite instance customised with the ship's attributes and team colours.
		m_ShipSpriteInstance			= App.sGame.mPlayerShip.mSpriteDef.CreateSpriteInstance();
		App.sGame.mPlayerShip.mSpriteDef.ProcessSpriteInstance(m_ShipSpriteInstance, App.sGame.mPlayerShip.mAttributes, App.sGame.mPlayerShip.mTeamColours);

		m_MaxActiveSlots				= App.sPlayerState.MaxArtifactSlots;

		ActivateSelections();

		// Reset artifact state to what the player had when he opened this panel
		// Then if they press "OK", we move the artifacts into their new positions (and add any more that they have opened)

		for(int s=0;s<5;s++)
		{
			// Snapshot of all five slots taken before any edits, used by the OK handler's diff.
			m_LastArtifactsEquipped[s]	= App.sPlayerState.GetArtifactSlot(s);
		}

		UpdateDoneButton();
		UpdateSelectedMenu();
		UpdateSelectedArtifact();
		UpdateArtifacts();
	}

	void UpdateDoneButton()
	{
		GuiButton guibutton				= Find((int)D.GUI_ID_BUTTON_GENERIC_OK) as GuiButton;

		// Counts active slots whose name resolves to no artifact, which is how an empty slot shows
		// up here.
		int filled_slots				= 0;
		for(int s=0;s<m_MaxActiveSlots;s++)
		{
			Artifact artifact;
			string artifact_name							= App.sPlayerState.GetArtifactSlot(s);
			App.sArtifactManager.GetArtifact(artifact_name, out artifact);

			if(artifact == null)
			{
				filled_slots++;
			}
		}

		// OK is disabled only when every active slot is empty; with 3 active slots all empty the
		// count is 3 and the button is disabled.
		guibutton.Disabled				= (m_MaxActiveSlots == filled_slots);

		// A player with no collected artifacts can always press OK to leave.
		if(App.sPlayerState.mCollectedArtifactNames.Count == 0)
		{
			guibutton.Disabled			= false;
		}
	}

	bool IsArtifactEquippedSlotEditable(string artifact_name)
	{
		Artifact artifact;
		App.sArtifactManager.GetArtifact(artifact_name, out artifact);

		// Returns false only for a known artifact that is not equippable; unknown names, including
		// an empty slot, count as editable.
		if(artifact != null)
		{
			if(!artifact.Equippable)
			{
				return false;
			}
		}
		return true;
	}

	bool EquipArtifact(int id)
	{
		// Converts ring index to artifact name via enum value id+1, e.g. id 0 gives the name of
		// value 1.
		string artifact					= ((Artifact.ArtifactTypes)(id+1)).ToString();

		int slot						= -1;

		// First pass see if there are any empty slots, put it in the first empty slot we find		
		for(int s=0;s<5;s++)
		{
			if("" == App.sPlayerState.GetArtifactSlot(s))
			{
				slot					= s;
				break;
			}
		}

		if(slot == -1)
		{
			// No empty slot found
			return false;
		}

		App.sPlayerState.SetArtifactSlot(slot, artifact);
		
		return true;
	}

	bool UnequipArtifact(int id)
	{
		string artifact					= ((Artifact.ArtifactTypes)(id+1)).ToString();

		int slot						= -1;
		
		// Finds the first slot holding this artifact's name and clears it; returns false if none
		// matches.
		for(int s=0;s<5;s++)
		{
			if(artifact == App.sPlayerState.GetArtifactSlot(s))
			{
				slot					= s;
				break;
			}
		}

		if(slot == -1)
		{
			// No artifact found equipped
			return false;
		}

		App.sPlayerState.SetArtifactSlot(slot, "");
		
		return true;
	}

	bool IsEquipped(string artifact_name)
	{
		// Matches by exact name across all five slots.
		for(int s=0;s<5;s++)
		{
			if(artifact_name == App.sPlayerState.GetArtifactSlot(s))
			{
				return true;
			}
		}
		
		return false;
	}

	bool IsEmptySlotAvailable()
	{
		int equipped_count				= 0;
		// Counts how many of the 13 artifact types occupy a slot and compares with the active slot
		// count; with 3 active and 2 equipped there is still room.
		for(int s=0;s<13;s++)
		{
			if(IsEquipped(((Artifact.ArtifactTypes)(s+1)).ToString()))
			{
				equipped_count++;
			}			
		}

		return (equipped_count < m_MaxActiveSlots);
	}

	void UpdateSelectedMenu()
	{
		// Normalise all selected buttons
		GuiButton guibutton				= Find((int)D.GUI_ID_BUTTON_ARTIFACT_EQUIP) as GuiButton;
		// Every action button is hidden and Equip/Unequip disabled first, so at most one is
		// re-shown below.
		guibutton.Animation.Out();
		guibutton.Disabled				= true;

		guibutton						= Find((int)D.GUI_ID_BUTTON_ARTIFACT_UNEQUIP) as GuiButton;
		guibutton.Animation.Out();
		guibutton.Disabled				= true;

		guibutton						= Find((int)D.GUI_ID_BUTTON_ARTIFACT_LOCKED) as GuiButton;
		guibutton.Animation.Out();

		guibutton						= Find((int)D.GUI_ID_BUTTON_ARTIFACT_FULL) as GuiButton;
		guibutton.Animation.Out();

		// With no selection all four buttons stay hidden.
		if(m_SelectedArtifact == -1)
		{
			return;
		}

		string artifact					= ((Artifact.ArtifactTypes)(m_SelectedArtifact+1)).ToString();

		HudArtifactEquip hudsel			= (HudArtifactEquip)m_HudSelections[m_SelectedArtifact];

		// Check the artifact being interacted with is collected
		if(hudsel.IsCollected())
		{
			if(IsEquipped(artifact)) // Artifact is equipped already
			{
				if(IsArtifactEquippedSlotEditable(artifact))
				{
					guibutton			= Find((int)D.GUI_ID_BUTTON_ARTIFACT_UNEQUIP) as GuiButton;
					guibutton.Animation.In();
					guibutton.Disabled	= false;
				}
				else
				{
					guibutton			= Find((int)D.GUI_ID_BUTTON_ARTIFACT_LOCKED) as GuiButton;
					guibutton.Animation.In();
				}
			}
			else
			{
				if(IsEmptySlotAvailable())
				{	
					guibutton			= Find((int)D.GUI_ID_BUTTON_ARTIFACT_EQUIP) as GuiButton;
					guibutton.Animation.In();
					guibutton.Disabled	= false;
				}
				else
				{
					guibutton			= Find((int)D.GUI_ID_BUTTON_ARTIFACT_FULL) as GuiButton;
					guibutton.Animation.In();
				}
			}
		}
	}

	void UpdateSelectedArtifact()
	{
		GuiSprite guisprite				= Find((int)D.GUI_ID_SPRITE_ARTIFACT_INFO_ICON) as GuiSprite;
		GuiText guilabel				= Find((int)D.GUI_ID_TEXT_ARTIFACT_INFO_TITLE) as GuiText;
		GuiTextScroll guitextscroll		= Find((int)D.GUI_ID_TEXT_ARTIFACT_INFO_BODY) as GuiTextScroll;

		if(m_SelectedArtifact != -1)
		{
			// Fallback icon, kept if the artifact lookup below finds nothing.
			guisprite.SetSprite("Artifact_2");

			Artifact artifact;
			App.sArtifactManager.GetArtifact(((Artifact.ArtifactTypes)(m_SelectedArtifact+1)).ToString(), out artifact);

			if(artifact != null)
			{
				Mob prototype;
				// The mob prototype name is "Artifact" followed by the artifact's own name, and is
				// cast to ArtifactMob for its sprites.
				App.sMobPrototypeManager.GetPrototype("Artifact"+artifact.mName, out prototype, true);
				ArtifactMob artifact_mob= (ArtifactMob)prototype;

				// Captured sprite is the coloured version
				string sprite			= artifact_mob.SpriteCaptured != null ? artifact_mob.SpriteCaptured : artifact_mob.Sprite;

				guisprite.SetSprite(sprite);
				
				// Title and body locale keys are built from the upper-cased artifact name.
				guilabel.Label			= App.sLocale.GetText("TEXT_ARTIFACT_"+artifact.mName.ToUpper());
				guitextscroll.SetText(App.sLocale.GetText("TEXT_ARTIFACTINFO_"+artifact.mName.ToUpper()), TextFormatter.Justify.Left|TextFormatter.Justify.Top);
			}
		}
		else
		{
			guisprite.SetSprite("");
			guilabel.Label				= "";
			// With nothing selected the body shows a hint and the title and icon are blanked.
			guitextscroll.SetText(App.sLocale.GetText("TEXT_ARTIFACTMENU_HINT"), TextFormatter.Justify.Left|TextFormatter.Justify.Top);
		}
	}

	// Refresh the selected/equipped/locked state of each collected artifact selection
	private void UpdateArtifacts()
	{
		// Uncollected selections are skipped and keep their flags as they are.
		for(int s=0;s<13;s++)
		{
			string artifact				= ((Artifact.ArtifactTypes)(s+1)).ToString();

			HudArtifactEquip hudsel		= (HudArtifactEquip)m_HudSelections[s];

			if(hudsel.IsCollected())
			{
				hudsel.Used				= false;
				hudsel.Equipped			= false;

				// Equipped doubles as the highlight for the current selection as well as marking
				// artifacts that sit in a slot.
				if(s == m_SelectedArtifact)
				{
					// The artifact slot we have hovered over
					hudsel.Equipped		= true;
				}

				if(IsEquipped(artifact))
				{
					// Equipped artifacts
					hudsel.Equipped		= true;

					// Used marks an equipped artifact that cannot be removed.
					if(!IsArtifactEquippedSlotEditable(artifact))
					{
						// Equipped but not editable artifacts
						hudsel.Used		= true;
					}
				}
			}
		}
		
	}
}
