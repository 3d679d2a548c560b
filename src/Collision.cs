using ZalsaLix;

using Tuna;

public class Collision
{
	public static bool TestAABBAABB(ColAABBRadial a, ColAABBRadial b)
	{
		// Exit with no intersection if separated along an axis
		if (TTMathf.Abs(a.mCenter.x - b.mCenter.x) > a.mRadius.x + b.mRadius.x)
			return false;
		// Touching edges count as overlap since only a strictly larger gap separates the boxes.
		if (TTMathf.Abs(a.mCenter.y - b.mCenter.y) > a.mRadius.y + b.mRadius.y)
			return false;

		// Overlapping on all axes means AABBs are intersecting
		return true;
	}

	public static bool TestAABBAABB(ColAABBCircle a, ColAABBCircle b)
	{
		// Exit with no intersection if separated along an axis
		if (TTMathf.Abs(a.mCenter.x - b.mCenter.x) > a.Radius + b.Radius)
			return false;
		// Uses the x radius on both axes, which is right only while both half-extents are equal,
		// as ColAABBCircle's own setters keep them.
		if (TTMathf.Abs(a.mCenter.y - b.mCenter.y) > a.Radius + b.Radius)
			return false;
		
		// Overlapping on all axes means AABBs are intersecting
		return true;
	}

	public static bool TestCircleAABB(ColAABBCircle a, ColAABBRadial b)
	{	
		// Compute squared distance between sphere center and AABB
		float sqDist = SqDistPointAABB(a.Center, b);
		
		// Sphere and AABB intersect if the (squared) distance between them is
		// less than the (squared) sphere radius
		return sqDist <= (a.mRadiusSquared);
	}

	public static bool TestCircleAABB(ColAABBCircle a, ColAABBMinMax b)
	{	
		// Compute squared distance between sphere center and AABB
		float sqDist = SqDistPointAABB(a.Center, b);
		
		// Sphere and AABB intersect if the (squared) distance between them is
		// less than the (squared) sphere radius
		return sqDist <= (a.mRadiusSquared);
	}

	public static bool TestCircleCircle(ColAABBCircle a, ColAABBCircle b)
	{
		Vector2 d = a.Center - b.Center;
		
		float distSquared = Vector2.Dot(d, d);
		
		// Only x radii are used, so both shapes are taken as true circles.
		float radius = a.mRadius.x + b.mRadius.x;
		
		return distSquared <= (radius * radius);
	}

	public static float SqDistPointAABB(Vector2 p, ColAABBRadial b)
	{
		float sqDist = 0.0f;

		float v = p.x;

		// Each axis adds only the distance by which the point lies outside the box; a point inside
		// gives 0.
		if (v < b.Left)
		{
			sqDist += (b.Left - v) * (b.Left - v);
		}
		else if (v > b.Right)
		{
			sqDist += (v - b.Right) * (v - b.Right);
		}
		
		v = p.y;
		
		if (v < b.Top)
		{
			sqDist += (b.Top - v) * (b.Top - v);
		}
		else if (v > b.Bottom)
		{
			sqDist += (v - b.Bottom) * (v - b.Bottom);
		}
		
		return sqDist;
	}

	public static float SqDistPointAABB(Vector2 p, ColAABBMinMax b)
	{
		float sqDist = 0.0f;
		
		float v = p.x;
		
		if (v < b.Left)
		{
			sqDist += (b.Left - v) * (b.Left - v);
		}
		else if (v > b.Right)
		{
			sqDist += (v - b.Right) * (v - b.Right);
		}
		
		v = p.y;
		
		if (v < b.Top)
		{
			sqDist += (b.Top - v) * (b.Top - v);
		}
		else if (v > b.Bottom)
		{
			sqDist += (v - b.Bottom) * (v - b.Bottom);
		}
		
		return sqDist;
	}

	public static bool PointContainedAABB(Vector2 p, ColAABBRadial b)
	{
		if (p.x < b.Left ||
		    p.x > b.Right)
		{
			return false;
		}

		if (p.y < b.Top ||
		    p.y > b.Bottom)
		{
			return false;
		}

		return true;
	}

	public static bool PointContainedAABB(Vector2 p, ColAABBMinMax b)
	{
		if (p.x < b.Left ||
		    p.x > b.Right)
		{
			return false;
		}
		
		if (p.y < b.Top ||
		    p.y > b.Bottom)
		{
			return false;
		}
		
		return true;
	}
}
