// Stand-in for the CAD host's .NET geometry API (namespace Teigha.Geometry): plain 2D and 3D math,
// with only the members that CP_DIM calls. Points compare with Tolerance.EqualPoint (default 1e-10).
using System;

namespace Teigha.Geometry
{
	public class Tolerance
	{
		internal static readonly Tolerance Global = new Tolerance(1e-10, 1e-10);
		public Tolerance(double equalVector, double equalPoint)
		{
			EqualVector = equalVector;
			EqualPoint = equalPoint;
		}
		internal double EqualVector { get; }
		internal double EqualPoint { get; }
	}

	public struct Vector2d
	{
		public Vector2d(double x, double y)
		{
			X = x;
			Y = y;
		}
		public double X { get; }
		public double Y { get; }
		public double Length => Math.Sqrt(X * X + Y * Y);
		/// <summary>The angle from the X axis, 0 to 2π.</summary>
		public double Angle
		{
			get
			{
				double a = Math.Atan2(Y, X);
				return a < 0 ? a + 2 * Math.PI : a;
			}
		}
		public Vector2d RotateBy(double angle)
		{
			double c = Math.Cos(angle), s = Math.Sin(angle);
			return new Vector2d(X * c - Y * s, X * s + Y * c);
		}
		internal double DotProduct(Vector2d v) => X * v.X + Y * v.Y;
		public static Vector2d operator *(Vector2d v, double d) => new Vector2d(v.X * d, v.Y * d);
		public static Vector2d operator *(double d, Vector2d v) => v * d;
		public static Vector2d operator /(Vector2d v, double d) => new Vector2d(v.X / d, v.Y / d);
	}

	public struct Point2d
	{
		public Point2d(double x, double y)
		{
			X = x;
			Y = y;
		}
		public double X { get; }
		public double Y { get; }
		public Vector2d GetAsVector() => new Vector2d(X, Y);
		public double GetDistanceTo(Point2d pt) => (this - pt).Length;
		public bool IsEqualTo(Point2d pt, Tolerance tol) => GetDistanceTo(pt) <= tol.EqualPoint;
		public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
		public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
		public static Vector2d operator -(Point2d p1, Point2d p2) => new Vector2d(p1.X - p2.X, p1.Y - p2.Y);
		public static Point2d operator /(Point2d p, double d) => new Point2d(p.X / d, p.Y / d);
	}

	public struct Vector3d
	{
		public static readonly Vector3d XAxis = new Vector3d(1, 0, 0);
		public Vector3d(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}
		public double X { get; }
		internal double Y { get; }
		internal double Z { get; }
		internal double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
		public Vector3d MultiplyBy(double d) => new Vector3d(X * d, Y * d, Z * d);
	}

	public struct Point3d
	{
		public Point3d(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
	}

	public struct Extents2d
	{
		public Extents2d(Point2d min, Point2d max)
		{
			MinPoint = min;
			MaxPoint = max;
		}
		public Point2d MinPoint { get; }
		public Point2d MaxPoint { get; }
	}

	public struct Extents3d
	{
		public Extents3d(Point3d min, Point3d max)
		{
			MinPoint = min;
			MaxPoint = max;
		}
		public Point3d MinPoint { get; }
		public Point3d MaxPoint { get; }
	}

	public class LinearEntity2d
	{
		protected LinearEntity2d(Point2d start, Point2d end)
		{
			StartPoint = start;
			EndPoint = end;
		}
		public Point2d StartPoint { get; }
		public Point2d EndPoint { get; }
		internal Vector2d Direction => EndPoint - StartPoint;

		/// <summary>The distance from pt to the nearest point of the segment.</summary>
		internal double DistanceTo(Point2d pt)
		{
			Vector2d d = Direction;
			double len2 = d.DotProduct(d);
			double t = len2 == 0 ? 0 : Math.Clamp((pt - StartPoint).DotProduct(d) / len2, 0, 1);
			return pt.GetDistanceTo(StartPoint + d * t);
		}
		public bool IsParallelTo(LinearEntity2d other, Tolerance tol)
		{
			Vector2d d1 = Direction, d2 = other.Direction;
			return Math.Abs(d1.X * d2.Y - d1.Y * d2.X) <= tol.EqualVector * d1.Length * d2.Length;
		}
		public Point2d[] IntersectWith(LinearEntity2d other) => IntersectWith(other, Tolerance.Global);
		/// <summary>The point where the two segments cross or touch; none for parallel segments.</summary>
		public Point2d[] IntersectWith(LinearEntity2d other, Tolerance tol)
		{
			if (IsParallelTo(other, tol))
				return new Point2d[0];
			Vector2d d1 = Direction, d2 = other.Direction;
			double cross = d1.X * d2.Y - d1.Y * d2.X;
			Vector2d w = other.StartPoint - StartPoint;
			Point2d pt = StartPoint + d1 * ((w.X * d2.Y - w.Y * d2.X) / cross);
			// When the segments do not cross, this stub gives an empty array, where the host's API
			// gives null.
			return DistanceTo(pt) <= tol.EqualPoint && other.DistanceTo(pt) <= tol.EqualPoint ? new[] { pt } : new Point2d[0];
		}
	}

	/// <summary>A class, so two segments are equal only when they are the same object.</summary>
	public class LineSegment2d : LinearEntity2d
	{
		public LineSegment2d(Point2d start, Point2d end) : base(start, end)
		{
		}
		public double Length => Direction.Length;
		public bool IsOn(Point2d pt) => IsOn(pt, Tolerance.Global);
		public bool IsOn(Point2d pt, Tolerance tol) => DistanceTo(pt) <= tol.EqualPoint;
		public double GetDistanceTo(Point2d pt) => DistanceTo(pt);
	}
}
