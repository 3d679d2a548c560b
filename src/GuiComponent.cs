/*
 * Base GUI element that keeps a rectangle, a target position, an animation, a label and state
 * flags behind properties, and gives subclasses virtual Destroy, Update, Render and OnMessage
 * hooks. The base Update only advances the animation, Render and Destroy do nothing, and OnMessage
 * returns false for every message.
 */
using ZalsaLix;

public class GuiComponent
{
    public int ID
    {
        get { return m_ID; }
    }

    public GuiRect Rect
    {
        get { return m_Rect; }
        set { m_Rect = value; }
    }

    public Vector2 TargetPosition
    {
        get { return m_TargetPosition; }
        set { m_TargetPosition = value; }
    }

    public GuiAnimation Animation
    {
        get { return m_Animation; }
        set { m_Animation = value; }
    }

    public string Label
    {
        get { return m_Label; }
        set { m_Label = value; }
    }

    public float LabelSize
    {
        get { return m_LabelSize; }
        set { m_LabelSize = value; }
    }

    public bool Active
    {
        get { return m_Active; }
        set { m_Active = value; }
    }

    /// <summary>
    /// Write-only; the stored value is read through IsVisible.
    /// </summary>
    public bool Visible
    {
        set { m_Visible = value; }
    }

    public bool HasFocus
    {
        get { return m_HasFocus; }
        set { m_HasFocus = value; }
    }

    public bool Disabled
    {
        get { return m_Disabled; }
        set { m_Disabled = value; }
    }

    public bool IsOver
    {
        get { return m_Over; }
        set { m_Over = value; }
    }

    public float Alpha
    {
        get { return m_Alpha; }
        set { m_Alpha = value; }
    }

    public bool Remove
    {
        get { return m_Remove; }
        set { m_Remove = value; }
    }

    public bool Animated
    {
        get { return m_Animated; }
        set { m_Animated = value; }
    }

    public bool HasBorder
    {
        get { return m_HasBorder; }
        set { m_HasBorder = value; }
    }

    public bool HasBackground
    {
        get { return m_HasBackground; }
        set { m_HasBackground = value; }
    }

    /// <summary>
    /// Each component creates its own rect and animation, so no instances are shared between
    /// components; alpha and label size start at 1.
    /// </summary>
    private GuiRect m_Rect = new GuiRect();
    private Vector2 m_TargetPosition = Vector2.zero;
    private GuiAnimation m_Animation = new GuiAnimation();

    private string m_Label = "";
    private float m_LabelSize = 1.0f;

    private int m_ID;

    private bool m_Active;
    private bool m_Visible;
    private bool m_Disabled;
    private bool m_HasFocus;

    private bool m_Over;

    private float m_Alpha = 1.0f;
    private bool m_Remove;
    private bool m_Animated;

    private bool m_HasBorder;
    private bool m_HasBackground;

    /// <summary>
    /// The ID is fixed here, and the property exposes only a getter.
    /// </summary>
    public GuiComponent(int id)
    {
        m_ID = id;
    }

    public virtual void Destroy()
    {
    }

    /// <summary>
    /// An override that skips base.Update stops this component's animation from advancing.
    /// </summary>
    public virtual void Update(float elapsedTime)
    {
        m_Animation.Update(elapsedTime);
    }

    public virtual void Render(GuiComponent parent)
    {
    }

    /// <summary>
    /// Returns false for every message unless a subclass overrides it.
    /// </summary>
    public virtual bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        return false;
    }

    /// <summary>
    /// These methods return the same fields that the matching properties expose.
    /// </summary>
    public bool IsActive()
    {
        return m_Active;
    }

    public bool IsVisible()
    {
        return m_Visible;
    }

    public bool IsFocus()
    {
        return m_HasFocus;
    }

    public bool IsDisabled()
    {
        return m_Disabled;
    }
}
