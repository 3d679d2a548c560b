/*
 * An axis-aligned rectangle stored as top-left X, Y and a size, where y grows downward, so Bottom
 * is Y + Height. It supplies edges, centre and size vectors, a strict point-containment test and
 * an intersection. The GUI components use it for layout, hit tests and row placement.
 */
using System;
using ZalsaLix;
using Tuna;

public class GuiRect
{
	private float m_X;
	private	float m_Y;
	private	float m_Width;
	private	float m_Height;
	
    public float X	{ get { return m_X; } set { m_X = value; } }
    public float Y  { get { return m_Y; } set { m_Y = value; } }
    public float Width { get { return m_Width; } set { m_Width = value; } }
    public float Height { get { return m_Height; } set { m_Height = value; } }

    public float Top { get { return m_Y; } }
    public float Bottom { get { return m_Y + m_Height; } }
    public float Left { get { return m_X; } }
    public float Right { get { return m_X + m_Width; } }

    public float CentreX { get { return m_X + (m_Width / 2.0f); } }
    public float CentreY { get { return m_Y + (m_Height / 2.0f); } }
    
    public float HalfWidth { get { return m_Width / 2.0f; } }
    public float HalfHeight { get { return m_Height / 2.0f; } }

    public Vector2 Position { get { return new Vector2(X, Y); } }
    public Vector2 PositionCentre { get { return new Vector2(X + HalfWidth, Y + HalfHeight); } }
    public Vector2 Size { get { return new Vector2(Width, Height); } }

    /// <summary>
    /// Leaves every field at 0, and a zero-size rect contains no point.
    /// </summary>
    public GuiRect()
    {

    }

	
	/// <summary>
	/// With handle_centre, x and y are taken as the centre. For example, (5, 5, 2, 4, true) gives X
	/// = 4 and Y = 3.
	/// </summary>
	public GuiRect(float x, float y, float width, float height, bool handle_centre = false)
	{
		m_X = x;
		m_Y = y;
		m_Width = width;
		m_Height = height;
		if (handle_centre)
		{
			m_X-= HalfWidth;
			m_Y-= HalfHeight;
		}
	}
	
	public GuiRect(Vector2 position, Vector2 size, bool handle_centre = false)
	{
		m_X = position.x;
		m_Y = position.y;
		m_Width = size.x;
		m_Height = size.y;
		if (handle_centre)
		{
            m_X -= HalfWidth;
            m_Y -= HalfHeight;
		}
	}
	
	public bool Contains(Vector2 position)
	{		
		float half_w = this.HalfWidth;
		float half_h = this.HalfHeight;
		
		float dx = Math.Abs(this.PositionCentre.x - position.x);
		float dy = Math.Abs(this.PositionCentre.y - position.y);
		// The comparison is strict, so points exactly on an edge count as outside.
		if (dx < half_w && dy < half_h)
		{
			return true;
		}
		
		return false;
	}
	
	public bool Contains(float x, float y)
	{
		return Contains(new Vector2(x, y));
	}
	
	public GuiRect Combine(GuiRect rhs)
	{
		// This is the overlap of the two rects. When they do not overlap, the width or height
		// comes out negative and is returned as is.
		float xMin = TTMathf.Max(Left, rhs.Left);
		float xMax = TTMathf.Min(Right, rhs.Right);
		float yMin = TTMathf.Max(Top, rhs.Top);
		float yMax = TTMathf.Min(Bottom, rhs.Bottom);
		return new GuiRect(xMin, yMin, xMax - xMin, yMax - yMin);
	}
}
