/*
 * Draws one loaded image centred in its rect, tinted and faded with its parent, with an optional
 * white border. SetImage loads the image resource, which is kept until a different image or
 * Destroy disposes it. Width and Height read the image's size and need an image loaded.
 */
using Tuna;
using ZalsaLix;

public class GuiImage : GuiComponent
{
    public Color Colour
    {
        set { m_ImageColour = value; }
    }

    public bool MaintainAspectRatio
    {
        set { m_MaintainAspectRatio = value; }
    }

    public int Width
    {
        get { return m_ImageResource.Width; }
    }

    public int Height
    {
        get { return m_ImageResource.Height; }
    }

    private Color m_ImageColour = Color.white;
    private string m_ImageName;
    private ImageResource m_ImageResource;
    private bool m_MaintainAspectRatio;

    public GuiImage(int id)
        : base(id)
    {
    }

    /// <summary>
    /// Clearing the name lets a later SetImage with the same name load it again.
    /// </summary>
    public override void Destroy()
    {
        if (m_ImageResource != null)
        {
            m_ImageResource.Dispose();
            m_ImageResource = null;
            m_ImageName = "";
        }
    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);

        Color c = m_ImageColour;
        c.a *= parent.Alpha;

        if (HasBorder)
        {
            Color border_col = Color.white;
            border_col.a *= parent.Alpha;
            App.sDrawing.Rect((int)Drawing.Layers.GuiText, parent.Rect.Position + Rect.Position + Rect.Size / 2, Rect.Size.x, Rect.Size.y, 0.025f, border_col);
        }
        
        if (m_ImageResource == null)
            return;

        float screen_aspect = App.sDisplaySettings.AspectRatio();

        float width = Rect.Width;
        float height = Rect.Height;
        // Width follows the image's proportions at the rect's height, divided by the screen
        // aspect. A 200 by 100 image in a 0.2 high rect on a 16:9 screen is about 0.225 wide.
        // Without MaintainAspectRatio, a result wider than the rect is scaled down evenly to fit.
        if (m_MaintainAspectRatio)
        {
            height = Rect.Height;
            width = (Rect.Height*((float)Width/(float)Height))/screen_aspect;
        }
        if (!m_MaintainAspectRatio)
        {
            height = Rect.Height;
            width = (Rect.Height*((float)Width/(float)Height))/screen_aspect;
            if (width > Rect.Width)
            {
                float scale = Rect.Width/width;
                width *= scale;
                height *= scale;
            }
        }
        App.sDrawing.GuiImage(m_ImageResource.mId, parent.Rect.Position + Rect.PositionCentre, width, height, c);
    }

    public void SetImage(string image_name)
    {
        if (m_ImageResource != null)
        {
            // An unchanged name with a loaded resource returns at once instead of reloading; the
            // name is recorded only after a successful load.
            if (m_ImageName == image_name)
                return;
            m_ImageResource.Dispose();
        }
        m_ImageResource = App.sResourceManager.GetImageResource(image_name);
        if (m_ImageResource == null)
        {
            return;
        }
        if (m_ImageResource.Load() == false)
        {
            m_ImageResource.Dispose();
            m_ImageResource = null;
            return;
        }
        m_ImageName = image_name;
    }

}
