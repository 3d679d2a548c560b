/*
 * Models an axis-aligned rectangle stored as a bottom-left corner plus a size. Every edge, centre
 * and vector view is computed on demand from those four fields, so setting X, Y, Width or Height
 * shifts all of them. The constructors can take the given point as the centre instead of the
 * corner. Contains tests whether a point lies strictly inside, and Combine returns the overlap of
 * two rectangles.
 */
using System.Linq;
using Tuna;
using ZalsaLix;

namespace ZalsaLix
{
	/// <summary>
	/// 空方形
	/// </summary>
	public class ClipRect
	{
		// 左下角坐标
		private float m_X;
		private float m_Y;
		// 大小
		private float m_Width;
		private float m_Height;

		public float X { get { return m_X; } set { m_X = value; } }
		public float Y { get { return m_Y; } set { m_Y = value; } }
        public float Width { get { return m_Width; } set { m_Width = value; } }
        public float Height { get { return m_Height; } set { m_Height = value; } }

		// 获取上下左右
		public float Top { get { return m_Y + m_Height; } }
		public float Bottom { get { return m_Y; } }
		public float Left { get { return m_X; } }
		public float Right { get { return m_X + m_Width; } }
		public float CentreX { get { return m_X + (m_Width / 2.0f); } }
		public float CentreY { get { return m_Y + (m_Height / 2.0f); } }

        public float HalfWidth { get { return m_Width / 2.0f; } }
        public float HalfHeight { get { return m_Height / 2.0f; } }

		public Vector2 Position { get { return (new Vector2(X, Y)); } }
        public Vector2 PositionCentre { get { return (new Vector2(X + HalfWidth, Y + HalfHeight)); } }
		public Vector2 Size { get { return (new Vector2(Width, Height)); } }

		public ClipRect()
		{
		}

		public ClipRect(float x, float y, float width, float height, bool handle_centre = false)
		{
			m_X = x;
			m_Y = y;
			m_Width = width;
			m_Height = height;

            // If the handle coordinate is the center 
            if (handle_centre)
            {
                // HalfWidth reads m_Width, so the size must be assigned before this shift; e.g.
                // x=10 and width=4 give m_X=8.
                m_X -= HalfWidth;
                m_Y -= HalfHeight;
            }
		}

        public ClipRect(Vector2 position, Vector2 size, bool handle_centre = false)
        {
            m_X = position.x;
            m_Y = position.y;
            m_Width = size.x; ;
            m_Height = size.y;

            // If the handle coordinate is the center 
            if (handle_centre)
            {
                m_X -= HalfWidth;
                m_Y -= HalfHeight;
            }
        }

        public bool Contains(Vector2 position)
        {
            float halfWidth = HalfWidth;
            float halfHeight = HalfHeight;

            // If the position you are calling is in the rectangle You can also use (Left,Right,Top,Bottom) 
            // But because you may also want to judge the center of the rectangle so use the following method
            float distanceX = TTMathf.Abs(PositionCentre.x - position.x);
            float distanceY = TTMathf.Abs(PositionCentre.y - position.y);

            // The comparisons are strict, so a point exactly on an edge counts as outside; e.g.
            // with centre x 5 and half width 2, x=7 gives distance 2, which is not less than 2, so
            // the result is false.
            if (distanceX < halfWidth && distanceY < halfHeight)
            {
                return true;
            }

            return false;
        }

        public bool Contains(float x, float y)
        {
            return(Contains(new Vector2(x, y)));
        }

		// 重叠区域
        public ClipRect Combine(ClipRect rhs)
		{
			float left = TTMathf.Max(Left, rhs.Left);
			float right = TTMathf.Min(Right, rhs.Right);
			float top = TTMathf.Min(Top, rhs.Top);
            float bottom = TTMathf.Max(Bottom, rhs.Bottom);
            // When the rectangles do not overlap, right-left or top-bottom comes out negative and
            // is kept as the size; e.g. spans 0..2 and 5..8 give width -3.
            return new ClipRect(left, bottom, right - left, top - bottom);
		}
	}
}
