/*
 * Shows the level map as a full-screen GUI panel: one button per level node, rings for the
 * highlighted and selected levels, the player ship, and lines between linked vortices. The player
 * picks a destination, and the panel then records where to continue and starts level loading.
 * Create must run first, because it builds the map buttons with consecutive message ids from
 * ButtonMapStart, one per node in the enumeration order of App.sLevelNodeManager.Nodes. Every
 * level index in the panel is a position in that same order. Show works out whether the map opened
 * from a vortex (game not paused) or from the pause menu, then Activate sets up the buttons and
 * indices. OnMessage only raises the m_Back and m_Exit flags, and Update acts on them and finishes
 * the fades.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using Color = ZalsaLix.Color;
using Vector2 = ZalsaLix.Vector2;
using Vector3 = ZalsaLix.Vector3;


public class LevelMapPanel : GuiPanel
{
	// Constants
	private const float              TRANSITION_SPEED        = 0.75f;
	/// <summary>
	/// Used as the size of the small circle sprites drawn at each vortex exit point in
	/// RenderLinkage.
	/// </summary>
	private const float              PANEL_BORDER            = 0.01f;
	private const int                PANEL_MAX_LINES         = 3;
	// Instance member variables
	private bool                     m_Initialised;
	
	/// <summary>
	/// Level index, counted in Nodes enumeration order, of the level that gets the target ring; it
	/// is set to the vortex destination or the current level in Activate.
	/// </summary>
	private int                      m_LevelHighlighted;  
	/// <summary>
	/// Index of the level being left, where the ship sprite is drawn; UpdateStatistics compares it
	/// with m_LevelSelected to choose the live stats source.
	/// </summary>
	private int                      m_LastLevelSelected;
	/// <summary>
	/// Index of the level the player has chosen; SelectLevel only ever sets it to an unlocked
	/// level.
	/// </summary>
	private int                      m_LevelSelected;
	/// <summary>
	/// Requests raised by input or demo mode and consumed by the next Update, which then clears
	/// them.
	/// </summary>
	private bool                     m_Exit;
	private bool                     m_Back;
	/// <summary>
	/// Remembers that the panel was left with Back, so that the end of the fade-out unpauses a game
	/// that Show paused.
	/// </summary>
	private bool                     m_BackWasSelected;
	/// <summary>
	/// True when Show found no game or a game that was not paused, i.e. the map was opened by
	/// entering a vortex rather than from the pause menu.
	/// </summary>
	private bool                     m_IsVortexLaunched;
	
	private string                   m_LevelName;
	private string                   m_LevelVortexName;
	private string                   m_LevelVortexTypeName;
	/// <summary>
	/// Level that the entered vortex leads to; Update only rewrites the continue point when the
	/// chosen level differs from it.
	/// </summary>
	private string                   m_TargetLevelName;
	/// <summary>
	/// Vortex to arrive at in the destination level; empty means the default entry.
	/// </summary>
	private string                   m_TargetLevelVortexName;

	/// <summary>
	/// Line width and ring sizes and colours, read from the LevelMap settings in Create.
	/// </summary>
	private float                    m_CellLineWidth;
	private float                    m_CellTargetSizeMultiplier;
	private float                    m_CellTargetSelectedSizeMultiplier;
	private Color                    m_CellTargetColour;
	private Color                    m_CellTargetSelectedColour;

	/// <summary>
	/// Stats for the selected level, filled by UpdateStatistics; each count is -1 when its key is
	/// missing from the stats setting, and all are 0 when no node matches the selection.
	/// </summary>
	private string                   m_StatisticsLevelName;
	private int                      m_StatisticsDiscoveredInitial;
	private int                      m_StatisticsDiscoveredCount;
	private int                      m_StatisticsConqueredInitial;
	private int                      m_StatisticsConqueredCount;
	private int                      m_StatisticsDataCannistersTotal;
	private int                      m_StatisticsDataCannistersCount;

	// Fades
	private ZalsaLix.FadeHelper      m_Fade                  = new ZalsaLix.FadeHelper(ZalsaLix.FadeHelper.Transition.EaseOut, ZalsaLix.FadeHelper.Transition.EaseIn, TRANSITION_SPEED);
	private ZalsaLix.FadeHelper      m_Transition            = new ZalsaLix.FadeHelper(ZalsaLix.FadeHelper.Transition.EaseOut, ZalsaLix.FadeHelper.Transition.EaseIn, TRANSITION_SPEED);

	// Elements
	private List<HudElement>         m_Elements;
	
	/// <summary>
	/// Lists the HUD elements in the order the constructor adds them; MaxElements comes after the
	/// four entries, so its value is 4.
	/// </summary>
	private enum HudElements
	{
		LevelName,
		DiscoverMeter,
		ConquerMeter,
		DataCannisterMeter,
		
		MaxElements
	};
	
	public string LevelName
	{
		get
		{
			return m_LevelName;
		}
		set
		{
			m_LevelName = value;
		}
	}
	
	public string LevelVortexName
	{
		get
		{
			return m_LevelVortexName;
		}
		set
		{
			m_LevelVortexName = value;
		}
	}
	
	public string LevelVortexTypeName
	{
		get
		{
			return m_LevelVortexTypeName;
		}
		set
		{
			m_LevelVortexTypeName = value;
		}
	}
	
	/// <summary>
	/// Read-only: only Activate, ActivateSelectedLevel and NewGame set it.
	/// </summary>
	public string TargetLevelVortexName
	{
		get
		{
			return m_TargetLevelVortexName;
		}
	}
	
	public string StatisticsLevelName
	{
		get
		{
			return m_StatisticsLevelName;
		}
		set
		{
			m_StatisticsLevelName = value;
		}
	}
	
	public int StatisticsDiscoveredInitial
	{
		get
		{
			return m_StatisticsDiscoveredInitial;
		}
		set
		{
			m_StatisticsDiscoveredInitial = value;
		}
	}
	
	public int StatisticsDiscoveredCount
	{
		get
		{
			return m_StatisticsDiscoveredCount;
		}
		set
		{
			m_StatisticsDiscoveredCount = value;
		}
	}
	
	public int StatisticsConqueredInitial
	{
		get
		{
			return m_StatisticsConqueredInitial;
		}
		set
		{
			m_StatisticsConqueredInitial = value;
		}
	}
	
	public int StatisticsConqueredCount
	{
		get
		{
			return m_StatisticsConqueredCount;
		}
		set
		{
			m_StatisticsConqueredCount = value;
		}
	}
	
	public int StatisticsDataCannistersTotal
	{
		get
		{
			return m_StatisticsDataCannistersTotal;
		}
		set
		{
			m_StatisticsDataCannistersTotal = value;
		}
	}
	
	public int StatisticsDataCannistersCount
	{
		get
		{
			return m_StatisticsDataCannistersCount;
		}
		set
		{
			m_StatisticsDataCannistersCount = value;
		}
	}

	// Instance members
	private SpriteInstance           m_ShipSpriteInstance;
	/// <summary>
	/// Blocks both map selection and Back in OnMessage; set in Activate for return-to-hub or a
	/// vortex type name containing "Start".
	/// </summary>
	private bool                     m_BackDisabled;
	/// <summary>
	/// Loaded in Show and disposed either right away when loading fails or when the fade-out
	/// completes in Update.
	/// </summary>
	private ImageResource            m_BGImageResource;

	// FUNCTIONS
	public LevelMapPanel() : base((int)MessageId.LevelMapPanel)
	{
		// Builds the four HUD elements, then initialises all of them before resetting any, in two
		// separate passes.
		m_Elements = new List<HudElement>();
		m_Elements.Add(new HudMapLevelName());
		m_Elements.Add(new HudMapDiscoverProgressMeter());;
		m_Elements.Add(new HudMapConquerProgressMeter());
		m_Elements.Add(new HudMapDataCannistersProgressMeter());
		
		for(int i = 0; i < m_Elements.Count; ++i)
		{
			m_Elements[i].Initialise();
		}
		
		for(int i = 0; i < m_Elements.Count; ++i)
		{
			m_Elements[i].Reset();
		}
	}
	
	override public void Update(float time)
	{
		// In demo mode a vortex-launched map chooses the highlighted level by itself; m_Exit set
		// here is handled further down in this same Update, and the fade-out check stops it from
		// firing again while the panel is hiding.
		if(App.sDemoMode && m_IsVortexLaunched && !m_Fade.IsFadingOut())
		{
			m_LevelSelected = m_LevelHighlighted;
			m_Exit          = true;
		}

		// The base update runs before the HUD elements and fades are advanced.
		base.Update(time);
		
		for(int i = 0; i < m_Elements.Count; ++i)
		{
			m_Elements[i].Update(time);
		}

		m_Fade.Update(time);
		// The panel alpha follows the fade every frame, so Render and the HUD fade with it.
		this.Alpha = m_Fade.Alpha();
		if(m_Fade.IsComplete())
		{
			// A finished fade-in re-enables input, which Hide disabled.
			if(m_Fade.IsFadingIn())
			{
				Disabled                = false;
			}
			else if(m_Fade.IsFadingOut())
			{
				// A finished fade-out deactivates the panel, drops the ship sprite and frees the
				// background image; the game is unpaused only when Back was used after a vortex
				// launch, because only that path paused it in Show.
				Active                  = false;
				m_ShipSpriteInstance    = null;
				if(m_BackWasSelected)
				{
					if(m_IsVortexLaunched && App.sGame != null)
					{
						App.sGame.UnpauseGame();
					}
				}
				if(m_BGImageResource != null)
				{
					m_BGImageResource.Dispose();
					m_BGImageResource = null;
				}
				m_BackWasSelected       = false;
			}
		}

		m_Transition.Update(time);
		// Ping-pong: when one direction completes the opposite one starts, giving the endless
		// pulse that RenderSelected multiplies into its alpha.
		if(m_Transition.IsComplete())
		{
			if(m_Transition.IsFadingIn())
			{
				m_Transition.FadeOut();
			}
			else
			{
				m_Transition.FadeIn();
			}
		}

		if(m_Back)
		{
			// Back starts the fade-out; when the map came from the pause menu, the pause menu is
			// shown again right away.
			Hide();
			if(!m_IsVortexLaunched)
			{
				App.sGame.mPauseMenuPanel.Show(false);
			}
			m_BackWasSelected       = true;
			m_Back                  = false;
		}

		if(m_Exit)
		{
			// m_LevelSelected is an enumeration index, so the node is found by counting; when no
			// node matches, nothing loads but the flag is still cleared.
			LevelNodeConfig node = FindLevelNodeFromIndex(m_LevelSelected);
			if(node != null)
			{
				// Choosing the level the vortex leads to keeps the continue point already
				// recorded; any other level becomes the continue point with an empty vortex name
				// and is saved. After NewGame the target is empty, so every choice is written.
				if((node.m_LevelName != m_TargetLevelName))
				{
					App.sPlayerState.SetContinue(node.m_LevelName, "");
					App.sPlayerState.SaveProgress(false);
				}

				App.sGame.mLoadingLevelPanel.LevelName = node.m_LevelName;
				App.sGame.mLoadingLevelPanel.Show();

				// By doing load having of the UI first enough side-effect happens to ensure
				// map rendering is ready to work as soon as loading screen is over
				Hide();
			}
			m_Exit                  = false;
		}
	}
	
	override public void Render(GuiComponent parent)
	{
		// Draws the background image first, then the rings, the ship, the links and finally the
		// HUD elements on top.
		base.Render(parent);
		
		// Starting rendering BG parts i.e. behind artwork
		if(Alpha > 0.0f && m_BGImageResource != null)
		{
			App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
			
			GuiRect r = new GuiRect(0, 0, 1, 1);
			ZalsaLix.Color col = ZalsaLix.Color.white;
			col.a = Alpha;
			
		
			// Fits the background to full panel height and scales the width by the texture aspect
			// divided by the screen aspect; for a 1024x512 texture, Height 1 and aspect 16/9:
			// 1/512 * 1024 / 1.778 ≈ 1.125. sceneheight is passed as the width.
			ResourceManager.TextureInfo ti = App.sResourceManager.GetTextureInfo(m_BGImageResource.mId);
			float screenwidth = App.sDisplaySettings.AspectRatio();
			float screentoactualwidth = (r.Height / ti.mTexture2D.Height);
			float sceneheight = ti.mTexture2D.Width * screentoactualwidth / screenwidth;

			App.sDrawing.GuiImage(m_BGImageResource.mId, new Vector2(r.CentreX, r.CentreY), sceneheight, r.Height, col);
		}
		
		// Starting rendering highlight parts i.e. in front of artwork
		App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);

		// Order matters for overlap: target ring and ship, pulsing selected ring, pass 0 draws the
		// vortex dots, pass 1 the link lines.
		RenderHighlight();
		RenderSelected();
		RenderLinkage(0);
		RenderLinkage(1);

		for(int i = 0; i < m_Elements.Count; ++i)
		{
			m_Elements[i].Render();
		}
	}
	
	override public bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
	{
		// A disabled panel (hiding, or not yet faded in) ignores every message.
		if(Disabled)
		{
			return false;
		}
		
		if(base.OnMessage(msg, x, y, value))
		{
			return true;
		}
		
		if(msg == GuiSystem.MessageType.Action)
		{
			// The message value carries the message id; ids from ButtonMapStart to ButtonMapEnd
			// are map cells, and subtracting ButtonMapStart gives the level index used by
			// SelectLevel.
			int messageid = (int)value;
			if(messageid >= (int)(MessageId.ButtonMapStart) && messageid <= (int)(MessageId.ButtonMapEnd))
			{
				// Map cells cannot be chosen in return-to-hub mode or while Back is disabled.
				if(App.sPlayerState.IsReturnToHub())
				{
					return false;
				}
				if(m_BackDisabled)
				{
					return false;
				}
				SelectLevel(messageid - (int)(MessageId.ButtonMapStart));
			}
			else
			{
				switch(messageid)
				{
					case (int)MessageId.ButtonMapPlay:
					{
						// Play only acts on a vortex launch; from the pause menu the Play button
						// is hidden in Activate anyway.
						if(m_IsVortexLaunched)
						{
							ActivateSelectedLevel();
						}
					}
					break;
					
					case (int)MessageId.ButtonMapBack:
					{
						if(App.sPlayerState.IsReturnToHub())
						{
							return false;
						}
						if(m_BackDisabled)
						{
							return false;
						}
						// Only a flag is set here; Update does the hiding on its next call.
						m_Back = true;
					}
					break;
				}
			}
		}
		
		// Every path after the base call returns false, including those that acted on a button.
		return false;
	}

	public void Create()
	{
		// Reads the shared menu sizes and the level map settings; the cell sizes themselves are
		// read later in UpdateSizes.
		TTSetting defaults = TTScript.Get("MenuManager.Defaults");
		TTSetting menu     = TTScript.Get("MenuManager.LevelMap");

		float buttonw      = defaults.Get("MenuButtonWidth").Real;
		float buttonh      = defaults.Get("MenuButtonHeight").Real;
		float buttonfont   = defaults.Get("MenuButtonFontSize").Real;
		
		float backbuttonw  = defaults.Get("MenuBackButtonWidth").Real;
		
		float ygutter      = defaults.Get("MenuYGutter").Real;
		float edgegutter   = defaults.Get("MenuEdgeGutter").Real;
		
		m_CellLineWidth                    = menu.Get("CellLineWidth").Real;
		m_CellTargetSizeMultiplier         = menu.Get("CellTargetSizeMultiplier").Real;
		m_CellTargetSelectedSizeMultiplier = menu.Get("CellTargetSelectedSizeMultiplier").Real;
		Color cellselectedcolour           = menu.Get("CellSelectedColour").Color4;
		Color cellunselectedcolour         = menu.Get("CellUnselectedColour").Color4;
		m_CellTargetColour                 = menu.Get("CellTargetColour").Color4;
		m_CellTargetSelectedColour         = menu.Get("CellTargetSelectedColour").Color4;
		
		Color cellenergyselectedcolour     = menu.Get("CellEnergySelectedColour").Color4;
		Color cellenergyunselectedcolour   = menu.Get("CellEnergyUnselectedColour").Color4;
		Color cellstrengthselectedcolour   = menu.Get("CellStrengthSelectedColour").Color4;
		Color cellstrengthunselectedcolour = menu.Get("CellStrengthUnselectedColour").Color4;
		Color cellspeedselectedcolour      = menu.Get("CellSpeedSelectedColour").Color4;
		Color cellspeedunselectedcolour    = menu.Get("CellSpeedUnselectedColour").Color4;
		
		// Full-screen panel, registered with the GUI system but inactive until Show.
		Rect = new GuiRect(0, 0, 1, 1);

		App.sGuiSystem.Add(this);		
		Active                 = false;
		Visible                = true;

		float aspect = App.sDisplaySettings.AspectRatio();

		int messageid = (int)MessageId.ButtonMapStart;
		// Message ids are handed out in Nodes enumeration order, and every index lookup in this
		// panel depends on that same order.
		foreach(KeyValuePair<string, LevelNodeConfig> nodepair in App.sLevelNodeManager.Nodes)
		{
			GuiMapButton button = AddComponent("GuiMapButton", messageid, true, true) as GuiMapButton;
			button.SelectedColour          = cellselectedcolour;
			button.UnselectedColour        = cellunselectedcolour;
			// "ST" must be tested before "S", because any name containing "ST" also contains "S"
			// and would otherwise always get the speed colours. The tests are case-sensitive, and
			// a name with none of them keeps the default cell colours.
			if(nodepair.Value.m_LevelName.Contains("ST"))
			{
				button.SelectedColour      = cellstrengthselectedcolour;
				button.UnselectedColour    = cellstrengthunselectedcolour;
			}
			else if(nodepair.Value.m_LevelName.Contains("S"))
			{
				button.SelectedColour      = cellspeedselectedcolour;
				button.UnselectedColour    = cellspeedunselectedcolour;
			}
			else if(nodepair.Value.m_LevelName.Contains("E"))
			{
				button.SelectedColour      = cellenergyselectedcolour;
				button.UnselectedColour    = cellenergyunselectedcolour;
			}
			messageid++;
		}

		Vector2 startposition = Vector2.zero;
		GuiButton button1 = AddComponent("GuiButton", (int)MessageId.ButtonMapPlay, true, true) as GuiButton;
		// Widths are divided by the screen aspect so that buttons keep their shape in normalised
		// coordinates; both buttons animate in from one screen width to the right.
		button1.Rect      = new GuiRect(startposition.x, startposition.y, buttonw / aspect, buttonh, true);
		button1.Label     = App.sLocale.GetText("TEXT_LEVELMAP_PLAY");
		button1.LabelSize = buttonfont;

		float offscreenrightoffset = 1.0f;
		button1.Animation.Relative = new Vector2(offscreenrightoffset, 0.0f);
		button1.Animated           = true;

		GuiButton button2 = AddComponent("GuiButton", (int)MessageId.ButtonMapBack, true, true) as GuiButton;
		button2.Rect      = new GuiRect(startposition.x, startposition.y, backbuttonw / aspect, buttonh, true);
		button2.Label     = App.sLocale.GetText("TEXT_GENERIC_BACK");
		button2.LabelSize = buttonfont;
		
		button2.Animation.Relative = new Vector2(offscreenrightoffset, 0.0f);
		button2.Animated = true;
		
		// Stacks Play above Back from the bottom-right corner, using the edge gutter as offset and
		// ygutter as spacing.
		LayoutControlsVertically((int)MessageId.ButtonMapPlay, (int)MessageId.ButtonMapBack, new Vector2(0.0f, edgegutter), ygutter, GuiAnchor.Right | GuiAnchor.Bottom);
	}
	
	public void Show()
	{
		// A paused game means the map came from the pause menu; no game or a running game counts
		// as a vortex launch.
		if((App.sGame != null) && App.sGame.IsPaused)
		{
			m_IsVortexLaunched = false;
		}
		else
		{
			m_IsVortexLaunched = true;
		}
		In();
		
		m_Fade.FadeIn();
		m_Transition.FadeIn();

		Active               = true;
		// On a vortex launch the game is paused while the map is open and progress is saved;
		// Update unpauses it only on Back.
		if(m_IsVortexLaunched && (App.sGame != null))
		{
			App.sGame.PauseGame();
		}
		if(m_IsVortexLaunched)
		{
			App.sPlayerState.SaveProgress(true);
		}
		for(int i = 0; i < m_Elements.Count; ++i)
		{
			m_Elements[i].Show(-1);
		}
		// When the "Map" image fails to load it is released, and Render then skips the background.
		m_BGImageResource = App.sResourceManager.GetImageResource("Map");
		if((m_BGImageResource != null) && !m_BGImageResource.Load())
		{
			m_BGImageResource.Dispose();
			m_BGImageResource = null;
		}
		// Activate runs last because it reads m_IsVortexLaunched and the level names that callers
		// set before Show.
		Activate();
	}
	
	private void Activate()
	{
		m_BackDisabled                = false;
		if(App.sPlayerState.IsReturnToHub())
		{
			m_BackDisabled            = true;
		}
		// m_LevelVortexTypeName must be set before Show, since Contains on a null string throws.
		if(m_LevelVortexTypeName.Contains("Start"))
		{
			m_BackDisabled            = true;
		}

		m_ShipSpriteInstance          = App.sGame.mPlayerShip.mSpriteDef.CreateSpriteInstance();
		App.sGame.mPlayerShip.mSpriteDef.ProcessSpriteInstance(m_ShipSpriteInstance, App.sGame.mPlayerShip.mAttributes, App.sGame.mPlayerShip.mTeamColours);
		
		// Three button setups: hub mode shows only Play, labelled for the hub; with Back disabled
		// Back is hidden; otherwise Back shows. Play shows only on a vortex launch or in hub mode.
		if(App.sPlayerState.IsReturnToHub())
		{
			GuiButton button1      = Find((int)MessageId.ButtonMapPlay) as GuiButton;
			button1.Visible        = true;
			button1.Active         = true;
			button1.Label          = App.sLocale.GetText("TEXT_LEVELMAP_HUB");
			GuiButton button2      = Find((int)MessageId.ButtonMapBack) as GuiButton;
			button2.Visible        = false;
			button2.Active         = false;
		}
		else
		if(m_BackDisabled)
		{
			GuiButton button1      = Find((int)MessageId.ButtonMapPlay) as GuiButton;
			button1.Visible        = m_IsVortexLaunched;
			button1.Active         = m_IsVortexLaunched;
			button1.Label          = App.sLocale.GetText("TEXT_LEVELMAP_PLAY");
			GuiButton button2      = Find((int)MessageId.ButtonMapBack) as GuiButton;
			button2.Visible        = false;
			button2.Active         = false;
		}
		else
		{
			GuiButton button1      = Find((int)MessageId.ButtonMapPlay) as GuiButton;
			button1.Visible        = m_IsVortexLaunched;
			button1.Active         = m_IsVortexLaunched;
			button1.Label          = App.sLocale.GetText("TEXT_LEVELMAP_PLAY");
			GuiButton button2      = Find((int)MessageId.ButtonMapBack) as GuiButton;
			button2.Visible        = true;
			button2.Active         = true;
		}
		
		int messageid = (int)MessageId.ButtonMapStart;
		foreach(KeyValuePair<string, LevelNodeConfig> nodepair in App.sLevelNodeManager.Nodes)
		{
			LevelNodeConfig plainnode = nodepair.Value;
			
			GuiMapButton button       = (Find(messageid) as GuiMapButton);
			button.Disabled              = true;
			button.Visible               = false;
			// Locked levels are hidden and disabled unless the debug option unlocks all levels.
			if(App.sDebugGameOptions.UnlockAllLevels || App.sPlayerState.IsLevelUnlocked(plainnode.m_LevelName))
			{
				button.Disabled          = false;
				button.Visible           = true;
			}

			button.Highlight             = false;
			if(plainnode != null)
			{
				// The current level reads its counts from the "Param" setting rather than its save
				// root; every other level uses its saved ".Stats".
				TTSetting stats = (plainnode != FindLevelNode(m_LevelName)) ? App.sGame.mLevelManager.GetLevelSaveRoot(plainnode.m_LevelName).GetDefault(".Stats", "") : TTScript.GetDefault("Param", "");
				
				int dscoverednow             = -1;
				int dcoveredat               = -1;

				int conqueredat              = -1;
				int conqueredmax             = -1;

				int collectedat              = -1;
				int collectedmax             = -1;
				
				if(stats != null)
				{
					TTSetting discovered;
					if(stats.GetIfExists("DiscoveredPlayerColonyCount", out discovered))
					{
						dscoverednow                       = discovered.Integer;
					}
					if(stats.GetIfExists("InitialHiddenPlayerColonyCount", out discovered))
					{
						dcoveredat                         = discovered.Integer;
					}
					if(stats.GetIfExists("ConqueredColonyCount", out discovered))
					{
						conqueredat                        = discovered.Integer;
					}
					if(stats.GetIfExists("InitialEnemyColonyCount", out discovered))
					{
						conqueredmax                       = discovered.Integer;
					}
					if(stats.GetIfExists("CollectedDataCannisterCount", out discovered))
					{
						collectedat                        = discovered.Integer;
					}
					if(stats.GetIfExists("InitialDataCannisterCount", out discovered))
					{
						collectedmax                       = discovered.Integer;
					}
				}
				
				// A cell is highlighted only when all six counts were found and each pair is
				// equal; for example 3 of 3 discovered, 5 of 5 conquered and 2 of 2 collected. Any
				// missing key leaves -1 and no highlight.
				if((dscoverednow != -1) && (dcoveredat != -1) && (conqueredat != -1) && (conqueredmax != -1) && (collectedat != -1) && (collectedmax != -1))
				{
					if((dscoverednow == dcoveredat) && (conqueredat == conqueredmax) && (collectedat == collectedmax))
					{
						button.Highlight = true;
					}
				}
			}
			
			messageid++;
		}
		
		// Layout and first statistics happen on the first activation only; the node positions set
		// here are reused by RenderLinkage.
		if(!m_Initialised)
		{
			UpdateSizes();
			
			UpdateStatistics();
			
			m_Initialised      = true;
		}
		
		// Resets to index 0; when the current level is unknown, the method stops here with
		// everything on the first node.
		m_TargetLevelName     = "";
		m_TargetLevelVortexName = "";
		m_LevelHighlighted    = 0;
		m_LevelSelected       = 0;
		m_LastLevelSelected   = 0;
		LevelNodeConfig node  = FindLevelNode(m_LevelName);
		if(node == null)
		{
			return;
		}
		
		m_LastLevelSelected   = FindLevelNodeIndex(m_LevelName);
		
		if(App.sPlayerState.IsReturnToHub())
		{
			// Return-to-hub moves the continue point and the current level to the hint root level,
			// restoring that level's last vortex, and selects it.
			TTSetting hintroot                  = TTScript.Get("LevelHint.Root");
			App.sPlayerState.SetContinue(hintroot.String, App.sPlayerState.GetLevelLastVortex(hintroot.String));
			m_LevelName                         = hintroot.String;
			m_LevelVortexName                   = "";
			
			m_LevelSelected = m_LevelHighlighted= FindLevelNodeIndex(m_LevelName);
		}
		else
		if(m_IsVortexLaunched)
		{
			// On a vortex launch the destination is the level named by the entered portal; it is
			// unlocked and its button revealed before the map is shown.
			LevelPortalConfig baseportal        = FindPortalNode(node, m_LevelVortexName);
			if(baseportal == null)
			{
				return;
			}
			
			m_TargetLevelName = baseportal.m_TargetLevelName;

			m_LevelSelected = m_LevelHighlighted= FindLevelNodeIndex(m_TargetLevelName);
			
			App.sPlayerState.UnlockLevel(m_TargetLevelName);
			GuiButton button              = Find(m_LevelHighlighted + (int)(MessageId.ButtonMapStart)) as GuiButton;
			button.Disabled               = false;
			button.Visible                = true;
			
			LevelNodeConfig targetnode    = FindLevelNode(baseportal.m_TargetLevelName);
			if(targetnode == null)
			{
				return;
			}
			
			// The arrival vortex is the destination's portal leading back to the current level, or
			// its first portal when none does; the early returns skip UpdateStatistics and leave
			// the arrival vortex empty.
			LevelPortalConfig targetportal= FindPortalNodeForLevel(targetnode, m_LevelName);
			if(targetportal == null)
			{
				targetportal              = FindFirstPortalNode(targetnode);
			}
			if(targetportal == null)
			{
				return;
			}
			
			m_TargetLevelVortexName       = targetportal.m_PortalName;
		}
		else
		{
			// Opened from the pause menu: the selection starts on the current level.
			m_LevelSelected = m_LevelHighlighted= FindLevelNodeIndex(m_LevelName);
		}
		
		UpdateStatistics();
	}
	
	public LevelNodeConfig FindLevelNode(string levelname)
	{
		// Linear scan; the first node with a matching name is returned, or null when none matches.
		foreach(KeyValuePair<string, LevelNodeConfig> nodepair in App.sLevelNodeManager.Nodes)
		{
			if(nodepair.Value.m_LevelName == levelname)
			{
				return nodepair.Value;
			}
		}
		return null;
	}
	
	public LevelPortalConfig FindPortalNode(LevelNodeConfig node, string portalname)
	{
		foreach(LevelPortalConfig port in node.m_Portals)
		{
			if(port.m_PortalName == portalname)
			{
				return port;
			}
		}
		return null;
	}

	private LevelPortalConfig FindFirstPortalNode(LevelNodeConfig node)
	{
		// Returns null for a node with no portals, so the caller in Activate can stop.
		if(node.m_Portals.Count > 0)
		{
			return node.m_Portals[0];
		}
		return null;
	}
	
	public LevelPortalConfig FindPortalNodeForLevel(LevelNodeConfig node, string levelname)
	{
		foreach(LevelPortalConfig port in node.m_Portals)
		{
			if(port.m_TargetLevelName == levelname)
			{
				return port;
			}
		}
		return null;
	}

	private int FindLevelNodeIndex(string levelname)
	{
		// Position of the first match in Nodes enumeration order, matching the button message-id
		// offset; -1 when not found.
		int lp = 0;
		foreach(KeyValuePair<string, LevelNodeConfig> nodepair in App.sLevelNodeManager.Nodes)
		{
			if(nodepair.Value.m_LevelName == levelname)
			{
				return lp;
			}
			lp++;
		}
		return -1;
	}

	private LevelNodeConfig FindLevelNodeFromIndex(int levelindex)
	{
		// The inverse of FindLevelNodeIndex; a negative or out-of-range index returns null.
		int lp = 0;
		foreach(KeyValuePair<string, LevelNodeConfig> nodepair in App.sLevelNodeManager.Nodes)
		{
			if(levelindex == lp)
			{
				return nodepair.Value;
			}
			lp++;
		}
		return null;
	}

	public void Hide()
	{
		// Starts the fade-out and disables input at once; Update finishes the deactivation when
		// the fade completes.
		for(int i = 0; i < m_Elements.Count; ++i)
		{
			m_Elements[i].Hide();
		}
		
		Out();
		
		m_Fade.FadeOut();
		m_Transition.FadeOut();

		Disabled              = true;
	}
	
	/// <summary>
	/// Turns a fraction of a full turn into a unit direction by rotating (0,-1), then divides x by
	/// the aspect. Example: 0.25 gives (1,0), then (0.667,0) at aspect 1.5; 0 gives (0,-1).
	/// </summary>
	private Vector2 RotateVortexPoint(float normalised_angle)
	{
		float    a = App.sDisplaySettings.AspectRatio();
		Vector2  p = new Vector2(0.0f, -1.0f);
		Vector2  out0;
		float    rads   = normalised_angle * (Tuna.TTMathf.PI * 2.0f);
		float    cosa = Tuna.TTMathf.Cos(rads);
		float    sina = Tuna.TTMathf.Sin(rads);
		
		out0.x = (cosa * p.x - sina * p.y);
		out0.y = (sina * p.x + cosa * p.y);
		out0.x /= a;

		return out0;
	}
	
	private bool IsVortexLocked(string levelname, string vortexname)
	{
		TTSetting rootsetting  = App.sGame.mLevelManager.GetLevelSaveRoot(levelname);
		TTSetting foundsetting;
		// Locked unless the save explicitly has "<vortex>.Locked" set to false; a missing entry
		// counts as locked.
		if(!rootsetting.GetIfExists(vortexname + ".Locked", out foundsetting) || foundsetting.Boolean)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Pass 0 draws a dot where each portal leaves its level, and pass 1 draws the lines; only
	/// levels that are unlocked, or all levels under the debug option, take part.
	/// </summary>
	private void RenderLinkage(int pass)
	{
		float screenaspect  = App.sDisplaySettings.AspectRatio();
		float    celllinewidth = m_CellLineWidth;
		foreach(KeyValuePair<string, LevelNodeConfig> nodepair in App.sLevelNodeManager.Nodes)
		{
			LevelNodeConfig plainnode = nodepair.Value;
			if(App.sDebugGameOptions.UnlockAllLevels || App.sPlayerState.IsLevelUnlocked(plainnode.m_LevelName))
			{
				Vector2  position               = plainnode.m_Position;
				
				float    currentalpha           = m_Fade.Alpha();
				Color    color                  = Color.white;
				color.a                        *= currentalpha;
				
				foreach(LevelPortalConfig portal in plainnode.m_Portals)
				{
					Vector2 fromoffset          = Vector2.zero;
					// A non-negative portal angle fixes the exit point; a negative angle means the
					// exit point faces the destination and is computed below.
					if(portal.m_PortalAngle >= 0.0f)
					{
						fromoffset              = RotateVortexPoint(portal.m_PortalAngle);
		
						if(pass == 0)
						{
							App.sDrawing.Sprite((int)SpriteDefinitionManager.SpriteDefinitionIndices.FXCircle, position + (fromoffset * 0.04f), PANEL_BORDER, color);
						}
					}
					
					foreach(KeyValuePair<string, LevelNodeConfig> destpair in App.sLevelNodeManager.Nodes)
					{
						LevelNodeConfig destnode          = destpair.Value;
						if(destnode.m_LevelName           == portal.m_TargetLevelName)
						{
							if(App.sDebugGameOptions.UnlockAllLevels || App.sPlayerState.IsLevelUnlocked(destnode.m_LevelName))
							{
								Vector2  destposition       = destnode.m_Position;
								if(portal.m_PortalAngle < 0.0f)
								{
									// Scaling x by the aspect before normalising makes the
									// direction correct on screen; dividing again afterwards
									// returns to normalised coordinates.
									fromoffset              = (destposition - position);
									fromoffset.x           *= screenaspect;
									fromoffset.Normalize();
									fromoffset.x           /= screenaspect;
									
									if(pass == 0)
									{
										App.sDrawing.Sprite((int)SpriteDefinitionManager.SpriteDefinitionIndices.FXCircle, position + (fromoffset * 0.04f), PANEL_BORDER, color);
									}
								}
								
								Vector2 tooffset            = Vector2.zero;
								bool    usinglinkage        = false;
								bool    directlylinked      = true;
								// Finds the destination's portal that leads back here; if that
								// portal is locked the line is not drawn, and if none exists the
								// link still counts as direct.
								foreach(LevelPortalConfig targetportal in destnode.m_Portals)
								{
									if(plainnode.m_LevelName == targetportal.m_TargetLevelName)
									{
										if(!App.sDebugGameOptions.UnlockAllLevels && IsVortexLocked(destnode.m_LevelName, targetportal.m_PortalName))
										{
											directlylinked    = false;
										}
										if(targetportal.m_PortalAngle >= 0.0f)
										{
											tooffset          = RotateVortexPoint(targetportal.m_PortalAngle);
											usinglinkage      = true;
										}
										break;
									}
								}
								if(!usinglinkage)
								{
									tooffset                  = (position - destposition);
									tooffset.x               *= screenaspect;
									tooffset.Normalize();
									tooffset.x               /= screenaspect;
								}
								// This break, like the one after drawing, only leaves the search
								// over destination nodes; the remaining portals of this level are
								// still processed.
								if(!directlylinked)
								{
									break;
								}
								if(pass == 1)
								{
									App.sDrawing.DebugLine(position + (fromoffset * 0.04f), destposition + (tooffset * 0.04f), celllinewidth, new Color(1.0f, 1.0f, 1.0f, 0.5f * currentalpha), new Color(1.0f, 1.0f, 1.0f, 0.5f * currentalpha), Drawing.CoordSystems.Normalised);
								}
								break;
							}
						}
					}
				}
			}
		}
	}
	
	private void RenderHighlight()
	{
		// Button rects do not exist before the first Activate.
		if(!m_Initialised)
		{
			return;
		}

		float    currentalpha = m_Fade.Alpha();
		
		// The target ring is centred on the highlighted cell and sized from the cell width times
		// CellTargetSizeMultiplier.
		GuiButton button      = (Find(m_LevelHighlighted + (int)(MessageId.ButtonMapStart)) as GuiButton);
		
		Color color           = m_CellTargetColour;
		color.a              *= currentalpha;
		App.sDrawing.Sprite((int)SpriteDefinitionManager.SpriteDefinitionIndices.FXCircle, button.Rect.Position + (button.Rect.Size / 2.0f), button.Rect.Size.x * m_CellTargetSizeMultiplier, color);
		
		if(m_ShipSpriteInstance != null)
		{
			float   screenaspect  = App.sDisplaySettings.AspectRatio();

			// The ship sits on the level being left and is drawn on the Gui layer, then the layer
			// is restored to GuiBackground for the half-alpha ring at 0.85 of the target size.
			button                = (Find(m_LastLevelSelected + (int)(MessageId.ButtonMapStart)) as GuiButton);
			App.sDrawing.SetLayer(Drawing.Layers.Gui);
			m_ShipSpriteInstance.Render(button.Rect.Position + (button.Rect.Size / 2.0f) - new Vector2(0, (0.005f)), 0.008f * App.sResourceManager.mSpriteToDisplayScaler, 0.0f, currentalpha, screenaspect);
			App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);

			color                 = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			color.a              *= currentalpha;
			App.sDrawing.Sprite((int)SpriteDefinitionManager.SpriteDefinitionIndices.FXCircle, button.Rect.Position + (button.Rect.Size / 2.0f), button.Rect.Size.x * m_CellTargetSizeMultiplier * 0.85f, color);
		}
	}
	
	private void RenderSelected()
	{
		if(!m_Initialised)
		{
			return;
		}
		
		// The panel fade times the ping-pong transition makes the selected ring pulse while it
		// fades with the panel.
		float    currentalpha = m_Fade.Alpha() * m_Transition.Alpha();
		
		GuiButton button      = (Find(m_LevelSelected + (int)(MessageId.ButtonMapStart)) as GuiButton);
		
		Color color           = m_CellTargetSelectedColour;
		color.a              *= currentalpha;
		App.sDrawing.Sprite((int)SpriteDefinitionManager.SpriteDefinitionIndices.FXCircle, button.Rect.Position + (button.Rect.Size / 2.0f), button.Rect.Size.x * m_CellTargetSelectedSizeMultiplier, color);
	}
	
	/// <summary>
	/// Places each map cell on a grid from the node's m_X and m_Y. Example: width 0.1, height 0.1,
	/// gutter 0.02, aspect 2, m_X 1, m_Y 2 gives x = 0.5 + 0.06 - 0.025 = 0.535 and y = 0.24 + 0.03
	/// = 0.27.
	/// </summary>
	private void UpdateSizes()
	{
		TTSetting menu       = TTScript.Get("MenuManager.LevelMap");

		float buttonw        = menu.Get("CellWidth").Real;
		float buttonh        = menu.Get("CellHeight").Real;
		float buttonfont     = menu.Get("CellFontSize").Real;
		float cellgutter     = menu.Get("CellGutter").Real;
		
		Vector2  offset      = new Vector2();
		
		offset.x             = 0.0f;
		offset.y             = 0.0f;

		int messageid        = (int)(MessageId.ButtonMapStart);
		float aspect         = App.sDisplaySettings.AspectRatio();
		foreach(KeyValuePair<string, LevelNodeConfig> nodepair in App.sLevelNodeManager.Nodes)
		{
			LevelNodeConfig plainnode       = nodepair.Value;

			Vector2 position                = offset;
			position.x                      = (0.5f + (plainnode.m_X * ((buttonw + cellgutter) / aspect)));
			position.y                      = (plainnode.m_Y * (buttonh + cellgutter));
			position.x                     -= (buttonw / aspect) / 2.0f;
			position.y                     += ((buttonh + cellgutter) / aspect) / 2.0f;
			// The position and half-extents are stored on the node, where RenderLinkage reads the
			// position.
			plainnode.m_Position            = position;
			plainnode.m_HalfWidth           = (buttonw / aspect) / 2.0f;
			plainnode.m_HalfHeight          = buttonh / 2.0f;

			GuiButton button                = Find(messageid) as GuiButton;
			button.Rect                     = new GuiRect(position.x, position.y, buttonw / aspect, buttonh, true);
			
			messageid++;
			
			button.LabelSize                = buttonfont;
		}
	}
	
	private void UpdateStatistics()
	{
		m_StatisticsLevelName                  = "";
		// Cleared first, so a missing node leaves an empty name and zero counts.
		m_StatisticsDiscoveredInitial          = m_StatisticsDiscoveredCount = m_StatisticsConqueredInitial = m_StatisticsConqueredCount = m_StatisticsDataCannistersTotal = m_StatisticsDataCannistersCount = 0;
		
		LevelNodeConfig node                   = FindLevelNodeFromIndex(m_LevelSelected);
		if(node == null)
		{
			return;
		}
		
		// Uses the localised label "TEXT_<NAME>_LABEL" when it exists (name "abc" gives
		// "TEXT_ABC_LABEL"), with the raw name appended in developer mode; otherwise the raw level
		// name.
		string title = "TEXT_" + node.m_LevelName.ToUpper() + "_LABEL";
		if(App.sLocale.Contains(title))
		{
			m_StatisticsLevelName              = App.sLocale.GetText(title);
			if(Tuna.TTDebug.DeveloperMode)
			{
				m_StatisticsLevelName += " " + node.m_LevelName;
			}
		}
		else
		{
			m_StatisticsLevelName              = node.m_LevelName;
		}
		
		// The level being left reads from "Param", as in Activate; any other selection reads its
		// saved ".Stats". Missing keys stay -1 and overwrite the zeros.
		TTSetting param                        = (m_LevelSelected != m_LastLevelSelected) ? App.sGame.mLevelManager.GetLevelSaveRoot(node.m_LevelName).GetDefault(".Stats", "") : TTScript.GetDefault("Param", "");
		
		int dscoverednow                       = -1;
		int dcoveredat                         = -1;
		
		int conqueredat                        = -1;
		int conqueredmax                       = -1;
		
		int collectedat                        = -1;
		int collectedmax                       = -1;
		
		if(param != null)
		{
			TTSetting discovered;
			if(param.GetIfExists("DiscoveredPlayerColonyCount", out discovered))
			{
				dscoverednow                   = discovered.Integer;
			}
			if(param.GetIfExists("InitialHiddenPlayerColonyCount", out discovered))
			{
				dcoveredat                     = discovered.Integer;
			}
			if(param.GetIfExists("ConqueredColonyCount", out discovered))
			{
				conqueredat                    = discovered.Integer;
			}
			if(param.GetIfExists("InitialEnemyColonyCount", out discovered))
			{
				conqueredmax                   = discovered.Integer;
			}
			if(param.GetIfExists("CollectedDataCannisterCount", out discovered))
			{
				collectedat                    = discovered.Integer;
			}
			if(param.GetIfExists("InitialDataCannisterCount", out discovered))
			{
				collectedmax                   = discovered.Integer;
			}
		}
		
		m_StatisticsDiscoveredInitial          = dcoveredat;
		m_StatisticsDiscoveredCount            = dscoverednow;
		
		m_StatisticsConqueredInitial           = conqueredmax;
		m_StatisticsConqueredCount             = conqueredat;
		
		m_StatisticsDataCannistersTotal        = collectedmax;
		m_StatisticsDataCannistersCount        = collectedat;
	}

	private void SelectLevel(int levelid)
	{
		// Unknown indices and locked levels are ignored, so m_LevelSelected only ever names an
		// unlocked node; the highlight does not move.
		LevelNodeConfig node                   = FindLevelNodeFromIndex(levelid);
		if(node == null)
		{
			return;
		}
		
		if(!App.sDebugGameOptions.UnlockAllLevels && !App.sPlayerState.IsLevelUnlocked(node.m_LevelName))
		{
			return;
		}
		
		m_LevelSelected       = levelid;
		
		UpdateStatistics();
	}

	private void ActivateSelectedLevel()
	{
		LevelNodeConfig node            = FindLevelNodeFromIndex(m_LevelSelected);
		if(node == null)
		{
			return;
		}
		
		// The same lock check as SelectLevel, repeated because m_LevelSelected can also be set by
		// Activate.
		if(!App.sDebugGameOptions.UnlockAllLevels && !App.sPlayerState.IsLevelUnlocked(node.m_LevelName))
		{
			return;
		}
		
		// Re-entering the current level keeps its vortex as the arrival point; the vortex's own
		// destination keeps the arrival vortex found in Activate, and any other level clears it
		// so the default entry is used.
		int oldhighlightedlevel         = FindLevelNodeIndex(m_LevelName);
		if(m_LevelSelected              == oldhighlightedlevel)
		{
			m_TargetLevelVortexName     = m_LevelVortexName;
		}
		else if(node.m_LevelName        != m_TargetLevelName)
		{
			m_TargetLevelVortexName     = "";
		}
		if(App.sPlayerState.IsReturnToHub())
		{
			// Choosing a level ends return-to-hub mode; m_Exit makes the next Update save and
			// start loading.
			App.sPlayerState.ReturnToHub  = false;
		}
		m_Exit                          = true;
	}
	
	public void NewGame()
	{
		// With the target cleared, whatever level is chosen next differs from it, so Update writes
		// and saves a new continue point.
		m_TargetLevelName               = "";
		m_TargetLevelVortexName         = "";
	}
}
