/*
 * Draws a HUD panel listing the player's equipped artifacts, one row per artifact with a sprite
 * icon and a localised name. ArtifactLoadoutListener observes both loadout states and rebuilds
 * three parallel lists (names, sprite defs and sprite instances) from artifact slots 0 to 4.
 * Render walks those lists to draw the rows. The lists stay index-aligned because each non-empty
 * slot adds one name and makes one AddItem call, which adds one def and one instance, either of
 * which may be null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using ZalsaLix;

/*
 * HUD element that displays what artifacts a level has
 */
internal class HudArtifactKey : HudElement
{
	private const float	FONT_SIZE = 1.1f;
	private const float HUD_PANEL_BORDER = 0.01f;

	List<string>	  m_ArtifactName = new List<string>();
	List<SpriteDef>	  m_SpriteDefs = new List<SpriteDef>();
	List<SpriteInstance>  m_SpriteInstances = new List<SpriteInstance>();

	float   m_SpriteScale = 0.01f;

	/********************************************************
	 * Member Functions
	 */
	public HudArtifactKey()
		: base()
	{
		Position = new Vector2(0.75f, 0.5f);
		Animation.Relative = new Vector2(1.0f, 0.0f);
		Animated = true;
	}

	public override void Initialise()
	{
		App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifactLoadout, ArtifactLoadoutListener);
		App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifactsEquipped, ArtifactLoadoutListener);
	}

	public override void Render()
	{
		if (!Active)
			return;

		base.Render();

		Vector2 pos = Position;
		pos.x += Animation.X;
		pos.y += Animation.Y;

		/*
		 * Calculate the size of the panel
		 */
		string str = " ";
		float width;
		float height;
		// The height of a single space is used as the row height for every artifact line.
		App.sDrawing.MeasureText(str, FONT_SIZE, out width, out height);
		
		/*
		 * Render the panel
		 */
		Color col = PanelColour;
		col.a *= FadeAlpha;

		// Panel height is the row count times the row height. Three artifacts at 0.04 give 0.12,
		// and with no artifacts the height is zero.
		float p_height = height * m_ArtifactName.Count;
		Vector2 render_pos = pos;
		// Rect is given the panel's centre, half its width and half its height past pos.
		render_pos.x += (ElementWidth/2.0f);
		render_pos.y += (p_height/2.0f);

		App.sDrawing.SetLayer(Drawing.Layers.HudBackground);
		App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, render_pos, ElementWidth, p_height, HUD_PANEL_BORDER, col);
		// Draws a strip a quarter of the panel height whose centre is 3/8 of the panel height from
		// the panel centre. With p_height 0.12 the offset is 0.045 and the strip height is 0.03.
		App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, render_pos + new Vector2(0.0f, p_height / 4.0f * 3.0f / 2.0f), ElementWidth, p_height / 4.0f, HUD_PANEL_BORDER, col);

		Color fontcol = Color.white;
		fontcol.a = FadeAlpha;

		App.sDrawing.SetLayer(Drawing.Layers.HudText);

		// Icons sit one eighth of the width in, and the text one more eighth after that.
		float x = pos.x + (ElementWidth / 8.0f);
		float y = pos.y;

		float artifact_height = height;

		float aspect_ratio = App.sDisplaySettings.AspectRatio();

		for (int i = 0; i < m_ArtifactName.Count; i++)
		{
			// The instance is null when the slot's artifact could not be found, so only the text
			// is drawn for that row.
			if (m_SpriteInstances[i] != null)
				m_SpriteInstances[i].Render(new Vector2(x, y + artifact_height / 2.0f), m_SpriteScale, 0.0f, FadeAlpha, aspect_ratio);
			
			// The locale key is the artifact id in upper case, appended to "TEXT_ARTIFACT_".
			App.sDrawing.DrawText(App.sLocale.GetText("TEXT_ARTIFACT_" + m_ArtifactName[i].ToUpper()), new Vector2(x + (ElementWidth / 8.0f) * 1, y), FONT_SIZE, fontcol);

			y += artifact_height;
		}
	}

	/* 
	 * Listener Functions 
	 */
	private void ArtifactLoadoutListener(object state)
	{
		// All three lists are cleared together so their indices stay matched during the rebuild.
		m_ArtifactName.Clear();
		m_SpriteDefs.Clear();
		m_SpriteInstances.Clear();

		for (int i = 0; i < 5; i++)
		{
			string artifact_id = App.sPlayerState.GetArtifactSlot(i);

			// An empty slot id adds no row at all.
			if (artifact_id != "")
			{
				m_ArtifactName.Add(artifact_id);

				Artifact artifact;
				App.sArtifactManager.GetArtifact(artifact_id, out artifact);

				if (artifact != null)
				{
					Mob mob;
					// Looks up the mob prototype named "Artifact" plus the artifact name and casts
					// it directly to ArtifactMob. The captured sprite is used when set, otherwise
					// the normal sprite.
					App.sMobPrototypeManager.GetPrototype("Artifact" + artifact.mName, out mob, true);
					ArtifactMob artifact_mob = (ArtifactMob) mob;

					string sprite_name = artifact_mob.SpriteCaptured == null ? artifact_mob.Sprite : artifact_mob.SpriteCaptured;

					AddItem(sprite_name);
				}
				else
					AddItem("");
			}
		}
	}

	/// <summary>
	/// An empty name adds null to both sprite lists, keeping them aligned with m_ArtifactName.
	/// Other names get an instance coloured with Team1's colours.
	/// </summary>
	private void AddItem(string item)
	{
		SpriteDef def = null;
		SpriteInstance sprite = null;

		if (item != "")
		{
			App.sSpriteManager.GetSpriteDef(item, out def);
			m_SpriteDefs.Add(def);

			sprite = def.CreateSpriteInstance();
			m_SpriteInstances.Add(sprite);

			Team team = Team.GetTeam("Team1");
			Attributes attributes = new Attributes(1.0f, 1.0f, 1.0f);
			def.ProcessSpriteInstance(sprite, attributes, team.mColours);
		}
		else
		{
			m_SpriteDefs.Add(null);
			m_SpriteInstances.Add(null);
		}
	}
}
