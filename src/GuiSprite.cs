/*
 * Shows one sprite centred in its rect, scaled by its own factor times the resource manager's
 * display scaler and faded with its parent. SetSprite replaces the sprite being shown.
 */
using Tuna;
using ZalsaLix;

public class GuiSprite : GuiComponent
{
    private string m_SpriteName;
    private SpriteDef m_SpriteDef;
    private SpriteInstance m_SpriteInstance;
    private float m_SpriteScale = 1.0f;

    public GuiSprite(int id)
        : base(id)
    {
    }

    public override void Destroy()
    {
        m_SpriteInstance = null;
        m_SpriteDef = null;
    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);
        float screen_aspect = App.sDisplaySettings.AspectRatio();
        if (m_SpriteInstance!=null)
            m_SpriteInstance.Render(parent.Rect.Position + Rect.PositionCentre, m_SpriteScale*App.sResourceManager.mSpriteToDisplayScaler, 0.0f, parent.Alpha, screen_aspect);
    }

    public void SetSpriteScale(float scale)
    {
        m_SpriteScale = scale;
    }

    public void SetSprite(string sprite_name)
    {
        // The old sprite is dropped first, so an empty name leaves nothing drawn. Otherwise a new
        // instance is built and processed with attributes (1,1,1) and the colours of the team
        // named Team1.
        m_SpriteInstance = null;
        m_SpriteDef = null;
        m_SpriteName = sprite_name;
        if (m_SpriteName != "")
        {
            App.sSpriteManager.GetSpriteDef(m_SpriteName, out m_SpriteDef);
            m_SpriteInstance = m_SpriteDef.CreateSpriteInstance();
            Team team = Team.GetTeam("Team1");
            Attributes attributes = new Attributes(1,1,1);
            m_SpriteDef.ProcessSpriteInstance(m_SpriteInstance, attributes, team.mColours);
        }
    }

}
