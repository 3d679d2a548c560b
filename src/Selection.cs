/*
 * Holds an axis-aligned box around an entity, stored as a centre with half extents, plus a type
 * flag and an attached object used for picking. Contains tests whether a point lies strictly
 * inside the box. Overlaps grows the box by a radius or by another box's half extents and compares
 * the centre gap on each axis.
 */
using System;
using ZalsaLix;
using Tuna;

//like a aabb for entities
public class Selection : IDisposable
{
	private Vector2 m_Position;
    private float   m_HalfWidth;
    private float   m_HalfHeight;
    private object  m_Object;
    private Types   m_Type;
    private int     m_ID;
    
    public Vector2 Position { get { return m_Position; } set { m_Position = value; } }
    /// <summary>
    /// Reads and writes only the half width; setting it leaves HalfHeight as it was, unlike the
    /// radius constructor and Update.
    /// </summary>
    public float   Radius { get { return m_HalfWidth; } set { m_HalfWidth = value; } }
    public float   HalfWidth { get { return m_HalfWidth; } set { m_HalfWidth = value; } }
    public float   HalfHeight { get { return m_HalfHeight; } set { m_HalfHeight = value; } }
    public object  Object { get { return m_Object; } set { m_Object = value; } }
    public Types   Type { get { return m_Type; } set { m_Type = value; } }
    public int     ID { get { return m_ID; } set { m_ID = value; } }
    
    /// <summary>
    /// Single-bit values, so several types can be OR'd into the mask that SelectionManager.GetAt
    /// tests.
    /// </summary>
    public enum Types
    {
    	Nothing            = 0,
    	Player             = 1 << 0,
    	Flora              = 1 << 1,
    	Seedlings          = 1 << 2,
		Mines              = 1 << 3,
		Artifact           = 1 << 4,
		Vortex             = 1 << 5,
		InterfaceElement   = 1 << 8,
		InterfacePlayer    = 1 << 9,
		InterfaceFlora     = 1 << 10
    }
    
    /// <summary>
    /// Extents stay zero, so Contains is false for every point until Update sets them.
    /// </summary>
    public Selection()
    {
         m_Object = null;
    }

    public Selection(object _object, Vector2 position, float radius)
    {
        m_Object = _object;
        m_Position = position;
        m_HalfWidth = m_HalfHeight = radius;
    }
    
    public Selection(object _object, Vector2 position, float width, float height)
    {
        m_Object = _object;
        m_Position = position;
        m_HalfWidth = width;
        m_HalfHeight = height;
    }

    /// <summary>
    /// Only drops the object reference; the box values remain.
    /// </summary>
    public void Dispose()
    {
        m_Object = null;
    }
    
    public void Update(Vector2 position, float radius)
    {
        m_Position = position;
        m_HalfWidth = m_HalfHeight = radius;
    }
    
    public void Update(Vector2 position, float width, float height)
    {
        m_Position = position;
        m_HalfWidth = width;
        m_HalfHeight = height;
    }

    public bool Contains(Vector2 position)
    {
        float halfw = m_HalfWidth;
        float halfh = m_HalfHeight;
        float dx = TTMathf.Abs(m_Position.x - position.x);
        float dy = TTMathf.Abs(m_Position.y - position.y);
        // The comparisons are strict, so edge points are outside: with centre (0, 0) and half
        // extents 10, the point (10, 0) gives dx 10, which is not below 10.
        if((dx < halfw) && (dy < halfh))
        {
            return true;
        }

        return false;
    }
    
    //box collision against the bounds grown by a radius.
    public bool Overlaps(Vector2 position, float radius)
    {
        // This tests the circle's bounding square: a box with half extents 10 at the origin and a
        // circle of radius 2 at (11, 11) give 11 < 12 on both axes, which counts as an overlap.
        float halfw = m_HalfWidth + radius;
        float halfh = m_HalfHeight + radius;
        float dx = TTMathf.Abs(m_Position.x - position.x);
        float dy = TTMathf.Abs(m_Position.y - position.y);
        if((dx < halfw) && (dy < halfh))
        {
            return true;
        }

        return false;
    }
    
    public bool Overlaps(Vector2 position, float hwidth, float hheight)
    {
        // Boxes that only touch along an edge do not count as overlapping.
        float halfw = m_HalfWidth + hwidth;
        float halfh = m_HalfHeight + hheight;
        float dx = TTMathf.Abs(m_Position.x - position.x);
        float dy = TTMathf.Abs(m_Position.y - position.y);
        if((dx < halfw) && (dy < halfh))
        {
            return true;
        }

        return false;
    }
}
