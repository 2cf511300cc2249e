/*
 * Reads model-space lines, polylines, arcs and multileaders on the configured layers, groups
 * touching geometry into separate outline regions, merges collinear pieces, and walks each
 * region's outline from a pair of short end segments to add rotated, aligned and angular
 * dimensions plus center-to-center hole dimensions. dim_TSize and dim_getIni set the sizes,
 * linesRegions and jointLines build the segment lists, and insertDims2Dwg(List, _areaDir) starts
 * the recursive findNextSeg inside one transaction. Later transactions spread overlapping chain
 * text, push colliding dimension lines outward and move hole leaders clear of dimension text. The
 * fields m_tr, m_db and m_blkTblRec, and the dimension and leader lists, carry data between these
 * passes, so they must be set before insertion and the lists cleared for each drawing. CU_DIM
 * works on the active document; CU_DIM_BATCH reads a list of drawing paths and saves each drawing
 * it opens from disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

using Bricscad.EditorInput;
using Bricscad.ApplicationServices;

namespace CP_DIM
{
	public partial class Command
	{
		/// <summary>
		/// Transaction, database and model-space record used by the insertion and repositioning
		/// helpers; the commands assign them before those helpers run, and several helpers return
		/// nothing or ObjectId.Null while any of them is null.
		/// </summary>
		private Transaction m_tr = null;
		private Database m_db = null;
		private BlockTableRecord m_blkTblRec = null;
		/// <summary>
		/// Count of dimensions added for the region being processed; insertDims2Dwg(List, _areaDir)
		/// resets it and reports success when it grew above zero.
		/// </summary>
		private int m_nDimInsert = 0;
		/// <summary>
		/// Comma-separated layer names whose geometry is read; getAllLines(Database) and the
		/// hidden-geometry readers split it and compare case-insensitively, and dim_getIni may
		/// replace it.
		/// </summary>
		private string LAYER_CHECK = "0,CENTER";
		/// <summary>
		/// Line type name that marks a line as a hole center line, compared case-insensitively in
		/// getLine.
		/// </summary>
		private string LINETYPE_HOLE = "CENTER";
		/// <summary>
		/// Section and key names looked up by dim_getIni.
		/// </summary>
		private const string SECT_LAYER = "LAYER";
		private const string SECT_LINETYPE = "LINETYPE";
		private const string SECT_SIZE = "SIZE";
		private const string KEY_LAYER_LINE = "LINE";
		private const string KEY_LAYER_DIM = "DIM";
		private const string KEY_LINETYPE_HOLE = "HOLE";
		private const string KEY_SIZE_THICKNESS = "Thickness";
		private const string KEY_SIZE_DIM = "Dim";
		/// <summary>
		/// XData application name; the first string (code 1000) stored on a line under it is parsed
		/// as that line's hole diameter.
		/// </summary>
		private const string XDATA_HOLE_DIAMETER_APP = "ZalleTia_CP3D_HoleDiameter";

		private const string DIM_BATCH = "CP_DIM_BATCH.txt";
		/// <summary>
		/// Angle tolerance in radians used by equal_Angle to classify lines as horizontal or
		/// vertical, and by getArc to drop arcs with almost no sweep.
		/// </summary>
		private const double ANGLE_TOL = 0.006283185307179587;
		/// <summary>
		/// Distance tolerance in drawing units for coordinate equality, range overlap and length
		/// checks throughout.
		/// </summary>
		private const double DIS_TOL = 0.01;
		/// <summary>
		/// Decimal places kept by round, so point coordinates read from different entities snap to
		/// the same values before they are compared.
		/// </summary>
		private const int ROUND_NUM = 2;
		/// <summary>
		/// Gap added between stacked hole-leader texts by repositionHoleLeader.
		/// </summary>
		private const double HOLE_LEADER_MIN_DIST = 6.0;

		/// <summary>
		/// Width of the short end segments searched for in each region; dim_TSize sets it from the
		/// drawing's folder name and insertDimBound also uses it as the step that allows a retry.
		/// </summary>
		private double T_SIZE = 10.0;
		private string LAYER_DIM = "DIM";
		/// <summary>
		/// Base dimension offset; dim_getIni reads it, then scaleDimDist replaces it with (value +
		/// Dimtxt) * Dimscale, e.g. 15 with Dimtxt 2.5 and Dimscale 1 gives 17.5.
		/// </summary>
		private double DIM_DIS = 15;

		/// <summary>
		/// Each entry is one chain of center dimensions, its horizontal flag and the bFirst flag
		/// from findNextSeg; scaleCenterDimText consumes them after the insertion transaction
		/// commits.
		/// </summary>
		private List<Tuple<ObjectIdCollection, bool, bool>> m_lstDimCenterNeed2Scale = new List<Tuple<ObjectIdCollection, bool, bool>>();
		/// <summary>
		/// Ids of vertical rotated dimensions; repositionAllHoleLeader shifts leader text away from
		/// their text and then clears the list.
		/// </summary>
		private List<ObjectId> m_lstVertDim = new List<ObjectId>();

		/// <summary>
		/// Leaders placed by repositionHoleLeader, later adjusted by repositionAllHoleLeader and
		/// moveHoleLeaderOutSide.
		/// </summary>
		private List<_holeLeader> m_lstHoleLeaderInRegion = new List<_holeLeader>();
		/// <summary>
		/// Plain obstacle boxes (outline edge pairs and aligned dimensions) that rotated dimensions
		/// are pushed away from.
		/// </summary>
		private List<Extents2d> m_lstVH_ext = new List<Extents2d>();
		/// <summary>
		/// Every rotated dimension inserted, with its box and accumulated move; insertDims2Dwg also
		/// checks it to skip a second dimension between the same two points.
		/// </summary>
		private List<_dimExtents> m_lstVH_dimExt = new List<_dimExtents>();
		/// <summary>
		/// Center of a hidden arc or circle; center lines passing through such a center are left
		/// out of dimensioning.
		/// </summary>
		private struct _hiddenCircleArc
		{
			public Point2d center { get; set; }
			public _hiddenCircleArc(Point2d c)
			{
				center = c;
			}
		};
		/// <summary>
		/// Point tolerance of 0.01 used for IsEqualTo and IsOn checks.
		/// </summary>
		Tolerance SYS_TOL = new Tolerance(0.01, 0.01);
		/// <summary>
		/// True when the dimension layer exists or was added; only then are new dimensions put on
		/// LAYER_DIM.
		/// </summary>
		private bool m_bCreatedDimLayer = false;
		/// <summary>
		/// Arrow size of the most recently read multileader; repositionHoleLeader offsets leader
		/// text by twice this value.
		/// </summary>
		private double m_leaderArrowSize = 5.0;
		private double round(double val)
		{
			return Math.Round(val, ROUND_NUM);
		}
		/// <summary>
		/// Drops Z and rounds X and Y to ROUND_NUM decimals.
		/// </summary>
		private Point2d pt3_2(Point3d pt)
		{
			return new Point2d(round(pt.X), round(pt.Y));
		}
		private Point3d pt2_3(Point2d pt)
		{
			return new Point3d(pt.X, pt.Y, 0);
		}
		private Vector3d vt2_3(Vector2d vt)
		{
			return new Vector3d(vt.X, vt.Y, 0.0);
		}
		private Point2d roundPt(Point2d pt)
		{
			return new Point2d(round(pt.X), round(pt.Y));
		}
		private bool equal_Angle(double angle, double compare)
		{
			return (Math.Abs(angle - compare) <= ANGLE_TOL);
		}
		private bool equal_Dis(double dis, double compare)
		{
			return (Math.Abs(dis - compare) <= DIS_TOL);
		}
		private bool equal_Tsize(double d1, double d2)
		{
			return (Math.Abs(d1 - d2) == T_SIZE);
		}
		private bool insideRange(double d, double min, double max)
		{
			return d >= min && d <= max;
		}
		/// <summary>
		/// Closed interval overlap with DIS_TOL slack, expecting min &lt;= max for each range; e.g.
		/// [0,10] and [10.005,20] count as overlapping because 10 + 0.01 is not below 10.005.
		/// </summary>
		private bool intersectRange(double min1, double max1, double min2, double max2)
		{
			return !(min1 > max2 + DIS_TOL) && !(max1 + DIS_TOL < min2);
		}
		private bool Equal_range(double min1, double max1, double min2, double max2)
		{
			return min1 == min2 && max1 == max2;
		}
		/// <summary>
		/// Uses the start point as minimum and end point as maximum, which matches segments built
		/// by lineSeg.
		/// </summary>
		Extents2d getExtent2d(_lineSeg2d seg)
		{
			return new Extents2d(seg.getPoint(false), seg.getPoint(true));
		}
		/// <summary>
		/// Bounding box of both segments, built from their per-axis minima and maxima.
		/// </summary>
		Extents2d getExtent2d(_lineSeg2d seg1, _lineSeg2d seg2)
		{
			Point2d ptMin = new Point2d(Math.Min(seg1.min(true), seg2.min(true)), Math.Min(seg1.min(false), seg2.min(false)));
			Point2d ptMax = new Point2d(Math.Max(seg1.max(true), seg2.max(true)), Math.Max(seg1.max(false), seg2.max(false)));
			return new Extents2d(ptMin, ptMax);
		}
		bool isMaxNearer(double min, double max, double check)
		{
			return Math.Abs(max - check) < Math.Abs(min - check);
		}
		/// <summary>
		/// Horz and Vert lines lie within ANGLE_TOL of the axes; Other covers every other line and
		/// each arc chord.
		/// </summary>
		enum _lineDir
		{
			Horz = 0,
			Vert,
			Other
		};
		/// <summary>
		/// Restricts which side of the outline insertDimBound may use for its overall dimension:
		/// forceMin keeps pairs whose first point is a minimum end, forceMax the rest, none keeps
		/// all.
		/// </summary>
		enum _dimDir
		{
			forceMin = 0,
			forceMax,
			none
		};
		/// <summary>
		/// Working segment: Horz and Vert segments are stored minimum point first, so start() and
		/// end() give the lower and higher coordinate along the segment's axis; hole_diameter is 0
		/// without XData, and leader has a null id until lineIDs2Segs attaches one.
		/// </summary>
		struct _lineSeg2d
		{
			public LineSegment2d seg;
			public bool isCenter;
			public _lineDir dir;
			public double hole_diameter;
			public _holeLeader leader;
			public _lineSeg2d(LineSegment2d _seg, bool _isCenter, _lineDir _dir, double _hole_diameter = 0)
			{
				seg = _seg;
				isCenter = _isCenter;
				dir = _dir;
				hole_diameter = _hole_diameter;
				leader = new _holeLeader(ObjectId.Null, new Extents2d(), new Point2d());
			}
			public double startX()
			{
				return seg.StartPoint.X;
			}
			public double startY()
			{
				return seg.StartPoint.Y;
			}
			public double endX()
			{
				return seg.EndPoint.X;
			}
			public double endY()
			{
				return seg.EndPoint.Y;
			}
			public double min(bool bX)
			{
				return bX ? Math.Min(startX(), endX()) : Math.Min(startY(), endY());
			}
			public double max(bool bX)
			{
				return bX ? Math.Max(startX(), endX()) : Math.Max(startY(), endY());
			}
			/// <summary>
			/// For Horz the X coordinate, for Vert and Other the Y coordinate.
			/// </summary>
			public double start()
			{
				return dir == _lineDir.Horz ? startX() : startY();
			}
			public double end()
			{
				return dir == _lineDir.Horz ? endX() : endY();
			}
			/// <summary>
			/// True returns EndPoint, which for a normalized Horz or Vert segment is the end with
			/// the larger coordinate.
			/// </summary>
			public Point2d getPoint(bool bMax)
			{
				return bMax ? seg.EndPoint : seg.StartPoint;
			}
			/// <summary>
			/// When both ends are equally distant the end point is returned.
			/// </summary>
			public Point2d nearer(Point2d pt)
			{
				return seg.StartPoint.GetDistanceTo(pt) < seg.EndPoint.GetDistanceTo(pt) ? seg.StartPoint : seg.EndPoint;
			}
		}
		/// <summary>
		/// bLine is false for an arc chord; linesRegions uses such chords only to join the two
		/// lines they connect and then drops them.
		/// </summary>
		private struct _lineSeg2dEx
		{
			public _lineSeg2d segEx;
			public bool bLine;
			public _lineSeg2dEx(_lineSeg2d _segEx, bool _bLine)
			{
				segEx = _segEx;
				bLine = _bLine;
			}
		}
		/// <summary>
		/// Outline vertex: bXMin is true when a horizontal segment starts here (its left end),
		/// bYMin likewise for a vertical segment's lower end, and bFree marks a point touched by a
		/// diagonal or chord so it pairs with either side.
		/// </summary>
		struct _PointOnLine
		{
			public Point2d pos { get; set; }
			public bool bXMin { get; set; }
			public bool bYMin { get; set; }
			public bool bFree { get; set; }
			public _PointOnLine(Point2d _pos, bool _bXMin, bool _bYMin, bool _bFree)
			{
				pos = _pos;
				bXMin = _bXMin;
				bYMin = _bYMin;
				bFree = _bFree;
			}
			public void setX(bool _bXMin)
			{
				bXMin = _bXMin;
			}
			public void setY(bool _bYMin)
			{
				bYMin = _bYMin;
			}
			public void setFree(bool _bFree)
			{
				bFree = _bFree;
			}
		}
		/// <summary>
		/// Side of its measured points on which a rotated dimension's line lies, which is also the
		/// direction it is pushed when it collides.
		/// </summary>
		enum _moveDir
		{
			right = 1,
			top = 2,
			left = 4,
			bottom = 8,
		};
		/// <summary>
		/// Multileader data: extents of its text and the first vertex of leader 0, used to attach
		/// it to the center line that vertex lies on.
		/// </summary>
		class _holeLeader
		{
			public ObjectId id { get; set; }
			public Extents2d ext_mtext { get; set; }
			public Point2d arrow_head { get; set; }
			public _holeLeader(ObjectId _id, Extents2d _ext, Point2d _arrow_head)
			{
				id = _id;
				ext_mtext = _ext;
				arrow_head = _arrow_head;
			}
			public double width()
			{
				return ext_mtext.MaxPoint.X - ext_mtext.MinPoint.X;
			}
			public double height()
			{
				return ext_mtext.MaxPoint.Y - ext_mtext.MinPoint.Y;
			}
		}

		/// <summary>
		/// Rotated dimension box plus the signed distance it has been pushed; being a class,
		/// changes made through filtered copies of the list are seen in m_lstVH_dimExt.
		/// </summary>
		class _dimExtents
		{
			public ObjectId id { get; set; }
			public Extents2d ext { get; set; }
			public double move { get; set; }
			public _moveDir dir { get; set; }
			public Point2d pt1 { get; set; }
			public Point2d pt2 { get; set; }

			public _dimExtents(ObjectId _id, Extents2d _ext, _moveDir _dir, Point2d _pt1, Point2d _pt2)
			{
				id = _id;
				ext = _ext;
				move = 0.0;
				dir = _dir;
				pt1 = _pt1;
				pt2 = _pt2;
			}
			/// <summary>
			/// Applies move on X for left and right, on Y for top and bottom; callers make move
			/// negative for left and bottom, e.g. left with move -17.5 gives (-17.5, 0).
			/// </summary>
			public Vector2d getMove()
			{
				double mx = (dir == _moveDir.right || dir == _moveDir.left) ? move : 0.0, my = (dir == _moveDir.right || dir == _moveDir.left) ? 0.0 : move;
				return new Vector2d(mx, my);
			}
			/// <summary>
			/// Center of the box along the push axis, including the current move.
			/// </summary>
			public double getMainCoord()
			{
				Vector2d vMove = getMove();
				Point2d center = (ext.MinPoint + ext.MaxPoint.GetAsVector()) / 2.0;
				return (dir == _moveDir.left || dir == _moveDir.right) ? center.X + vMove.X : center.Y + vMove.Y;
			}
			public Extents2d GetExtents()
			{
				Vector2d vmove = getMove();
				return new Extents2d(ext.MinPoint + vmove, ext.MaxPoint + vmove);
			}
			/// <summary>
			/// Compares the spans across the push axis and reports overlap only when they overlap
			/// by more than the DIS_TOL slack.
			/// </summary>
			public bool isMoveRange(_dimExtents next)
			{
				double min1 = (dir == _moveDir.right || dir == _moveDir.left) ? ext.MinPoint.Y : ext.MinPoint.X,
					max1 = (dir == _moveDir.right || dir == _moveDir.left) ? ext.MaxPoint.Y : ext.MaxPoint.X,
					min2 = (next.dir == _moveDir.right || next.dir == _moveDir.left) ? next.ext.MinPoint.Y : next.ext.MinPoint.X,
					max2 = (next.dir == _moveDir.right || next.dir == _moveDir.left) ? next.ext.MaxPoint.Y : next.ext.MaxPoint.X;
				return !(min1 + DIS_TOL > max2 || max1 - DIS_TOL < min2);
			}
			/// <summary>
			/// Pushes next until its main coordinate is at least dis beyond this one's in the push
			/// direction, one step of dis per call; e.g. top, 100 and 110 with dis 17.5: gap 10 is
			/// short, next moves to 127.5, gap 27.5 stops the recursion and true is returned.
			/// </summary>
			public bool moveNext(ref _dimExtents next, double dis)
			{
				double my = getMainCoord(), y1 = next.getMainCoord();
				int r = (dir == _moveDir.right || dir == _moveDir.top ? 1 : -1);
				double c = y1 - my, d = r * dis;
				if (r == 1 && c >= d || r == -1 && c <= d)
					return false;
				next.move += r * dis;
				moveNext(ref next, dis);
				return true;
			}
		}
		/// <summary>
		/// A zero-length vector is returned unchanged instead of dividing by zero.
		/// </summary>
		private Vector2d toUnitVector(Vector2d vec)
		{
			return vec.Length == 0.0 ? vec : vec / vec.Length;
		}
		private bool intersectSegs(LineSegment2d seg1, LineSegment2d seg2)
		{
			Point2d[] vt2d = seg1.IntersectWith(seg2);
			return vt2d == null || vt2d.Length == 0 ? false : true;
		}
		private bool intersectSegs(_lineSeg2d seg1, _lineSeg2d seg2)
		{
			return intersectSegs(seg1.seg, seg2.seg);
		}
		/// <summary>
		/// Strict crossing test between one horizontal and one vertical normalized segment;
		/// touching at an end does not count, e.g. horizontal (0,5)-(10,5) crosses vertical
		/// (5,0)-(5,8) but not (10,0)-(10,8).
		/// </summary>
		private bool intersectSegsEx(_lineSeg2d seg1, _lineSeg2d seg2)
		{
			if (seg1.dir == _lineDir.Other || seg2.dir == _lineDir.Other || seg1.dir == seg2.dir)
				return false;
			_lineSeg2d horz = seg1.dir == _lineDir.Horz ? seg1 : seg2, vert = seg1.dir == _lineDir.Horz ? seg2 : seg1;
			return vert.startX() > horz.startX() && vert.startX() < horz.endX() && horz.startY() > vert.startY() && horz.startY() < vert.endY();
		}
		/// <summary>
		/// Intersection of the infinite lines through both segments from their slopes, with seg1
		/// vertical and seg2 vertical handled by fixing x; e.g. (0,0)-(1,1) and (0,2)-(2,2) give k1
		/// = 1, k2 = 0, x = 2, y = 2.
		/// </summary>
		private Point2d intersecSegs(LineSegment2d seg1, LineSegment2d seg2)
		{
			double x, y;
			if (seg1.StartPoint.X == seg1.EndPoint.X)
			{
				x = seg1.StartPoint.X;
				if (seg2.StartPoint.Y == seg2.EndPoint.Y)
					y = seg2.StartPoint.Y;
				else
					y = (seg2.EndPoint.Y - seg2.StartPoint.Y) * (x - seg2.StartPoint.X) / (seg2.EndPoint.X - seg2.StartPoint.X) + seg2.StartPoint.Y;
			}
			else
			{
				double k1 = (seg1.EndPoint.Y - seg1.StartPoint.Y) / (seg1.EndPoint.X - seg1.StartPoint.X);
				if (seg2.EndPoint.X != seg2.StartPoint.X)
				{
					double k2 = (seg2.EndPoint.Y - seg2.StartPoint.Y) / (seg2.EndPoint.X - seg2.StartPoint.X);
					x = (k1 * seg1.StartPoint.X - seg1.StartPoint.Y + seg2.StartPoint.Y - k2 * seg2.StartPoint.X) / (k1 - k2);
				}
				else
					x = seg2.EndPoint.X;
				y = k1 * (x - seg1.StartPoint.X) + seg1.StartPoint.Y;
			}
			return new Point2d(x, y);
		}
		/// <summary>
		/// Same direction, on one line within DIS_TOL, and ranges overlapping or touching;
		/// diagonals never overlap here.
		/// </summary>
		private bool overlapSegs(_lineSeg2d seg1, _lineSeg2d seg2)
		{
			if (seg1.dir == _lineDir.Other || seg1.dir != seg2.dir)
				return false;
			if (seg1.dir == _lineDir.Horz && equal_Dis(seg1.startY(), seg2.startY()))
				return intersectRange(seg1.startX(), seg1.endX(), seg2.startX(), seg2.endX());
			if (seg1.dir == _lineDir.Vert && equal_Dis(seg1.startX(), seg2.startX()))
				return intersectRange(seg1.startY(), seg1.endY(), seg2.startY(), seg2.endY());
			return false;
		}
		/// <summary>
		/// Same direction and on one line within DIS_TOL, however far apart, so pieces of one
		/// center line on the same axis join into one.
		/// </summary>
		private bool overlapCenterSegs(_lineSeg2d seg1, _lineSeg2d seg2)
		{
			if (seg1.dir == _lineDir.Other || seg1.dir != seg2.dir)
				return false;

			if (seg1.dir == _lineDir.Horz && equal_Dis(seg1.startY(), seg2.startY()))
				return true;

			if (seg1.dir == _lineDir.Vert && equal_Dis(seg1.startX(), seg2.startX()))
				return true;

			return false;
		}
		/// <summary>
		/// With three to five region boxes, picks the first box that shares its X span with one box
		/// and its Y span with another as the center view, then labels boxes with the same Y span
		/// to its right or left and with the same X span above or below; keys are indices into
		/// lstExts and the result is empty when no center is found.
		/// </summary>
		Dictionary<int, _areaDir> fullAreaZu(List<Extents2d> lstExts)
		{
			Dictionary<int, _areaDir> dicRet = new Dictionary<int, _areaDir>();
			if (lstExts.Count > 5 || lstExts.Count <= 2)
				return dicRet;
			List<Tuple<Extents2d, int>> lstTuple = lstExts.Select((value, index) => new Tuple<Extents2d, int>(value, index)).ToList();
			int centerIdx = -1;
			for (int i = 0; i < lstExts.Count; i++)
			{
				Extents2d ext = lstExts[i];
				bool bFoundH = (lstTuple.FindIndex(it => { return it.Item2 != i && equal_Dis(ext.MinPoint.X, it.Item1.MinPoint.X) && equal_Dis(ext.MaxPoint.X, it.Item1.MaxPoint.X); }) >= 0),
					bFoundV = (lstTuple.FindIndex(it => { return it.Item2 != i && equal_Dis(ext.MinPoint.Y, it.Item1.MinPoint.Y) && equal_Dis(ext.MaxPoint.Y, it.Item1.MaxPoint.Y); }) >= 0);
				if (bFoundH && bFoundV)
				{
					centerIdx = i;
					break;
				}
			}
			if (centerIdx < 0)
				return dicRet;
			int rightI = lstTuple.FindIndex(it => { return it.Item2 != centerIdx && equal_Dis(lstExts[centerIdx].MinPoint.Y, it.Item1.MinPoint.Y) && equal_Dis(lstExts[centerIdx].MaxPoint.Y, it.Item1.MaxPoint.Y) && (lstExts[centerIdx].MaxPoint.X < it.Item1.MinPoint.X); });
			int topI = lstTuple.FindIndex(it => { return it.Item2 != centerIdx && equal_Dis(lstExts[centerIdx].MinPoint.X, it.Item1.MinPoint.X) && equal_Dis(lstExts[centerIdx].MaxPoint.X, it.Item1.MaxPoint.X) && (lstExts[centerIdx].MaxPoint.Y < it.Item1.MinPoint.Y); });
			int leftI = lstTuple.FindIndex(it => { return it.Item2 != centerIdx && equal_Dis(lstExts[centerIdx].MinPoint.Y, it.Item1.MinPoint.Y) && equal_Dis(lstExts[centerIdx].MaxPoint.Y, it.Item1.MaxPoint.Y) && (lstExts[centerIdx].MinPoint.X > it.Item1.MaxPoint.X); });
			int bottomI = lstTuple.FindIndex(it => { return it.Item2 != centerIdx && equal_Dis(lstExts[centerIdx].MinPoint.X, it.Item1.MinPoint.X) && equal_Dis(lstExts[centerIdx].MaxPoint.X, it.Item1.MaxPoint.X) && (lstExts[centerIdx].MinPoint.Y > it.Item1.MaxPoint.Y); });
			dicRet[centerIdx] = _areaDir.center;
			if (rightI >= 0)
				dicRet[rightI] = _areaDir.right;
			if (topI >= 0)
				dicRet[topI] = _areaDir.top;
			if (leftI >= 0)
				dicRet[leftI] = _areaDir.left;
			if (bottomI >= 0)
				dicRet[bottomI] = _areaDir.bottom;
			return dicRet;
		}
		/// <summary>
		/// Clusters segments whose boxes overlap into regions, then closes corners: each arc chord
		/// whose two ends touch two different lines makes those lines meet at their intersection,
		/// and the chords are dropped.
		/// </summary>
		Tuple<List<List<_lineSeg2d>>, Dictionary<int, _areaDir>> linesRegions(Database db, ObjectIdCollection ids)
		{
			List<_lineSeg2dEx> lstSegs = lineIDs2Segs(db, ids);
			List<Tuple<Extents2d, List<int>>> boxes = new List<Tuple<Extents2d, List<int>>>();
			for (int i = 0; i < lstSegs.Count; i++)
			{
				boxes.Add(new Tuple<Extents2d, List<int>>(seg2box(lstSegs[i].segEx.seg), new List<int>() { i }));
			}
			int cnt;
			// Repeats until a full pass merges nothing, since a grown box can touch a box already
			// passed over.
			do
			{
				cnt = boxes.Count();
				for (int i = 0; i < boxes.Count - 1; i++)
				{
					for (int j = i + 1; j < boxes.Count; j++)
					{
						if (isInterSectBox(boxes[i].Item1, boxes[j].Item1))
						{
							Extents2d ext = boxCombine(boxes[i].Item1, boxes[j].Item1);
							List<int> lstL = new List<int>(boxes[i].Item2);
							lstL.AddRange(boxes[j].Item2);
							boxes[i] = new Tuple<Extents2d, List<int>>(ext, lstL);
							boxes.RemoveAt(j);
							// Steps back after removal so the element moved into slot j is still
							// checked.
							j--;
						}
					}
				}
			} while (cnt != boxes.Count);
			List<List<_lineSeg2dEx>> ip = boxes.Select(tp => tp.Item2.Select(idx => lstSegs[idx]).ToList()).ToList();
			List<List<_lineSeg2d>> retLst = new List<List<_lineSeg2d>>();
			List<Extents2d> retBoxes = new List<Extents2d>();
			Point2d pt;
			for (int m = 0; m < ip.Count; m++)
			{
				List<_lineSeg2dEx> pts = ip[m];
				List<_lineSeg2dEx> pts_L = pts.Where(it => it.bLine).ToList();
				List<_lineSeg2dEx> pts_C = pts.Where(it => !it.bLine).ToList();

				// Both ends of the chord must touch line segments, and different ones, before the
				// lines are joined.
				foreach (_lineSeg2dEx ls in pts_C)
				{
					_lineSeg2d seg = ls.segEx;
					int idx1, idx2;
					pt = seg.getPoint(false);
					idx1 = pts_L.FindIndex(it => it.segEx.getPoint(false).IsEqualTo(pt, SYS_TOL) || it.segEx.getPoint(true).IsEqualTo(pt, SYS_TOL));
					if (idx1 >= 0)
					{
						seg = ls.segEx;
						pt = seg.getPoint(true);
						idx2 = pts_L.FindIndex(it => it.segEx.getPoint(false).IsEqualTo(pt, SYS_TOL) || it.segEx.getPoint(true).IsEqualTo(pt, SYS_TOL));
						if (idx1 != idx2 && idx1 >= 0 && idx2 >= 0)
						{
							_lineSeg2dEx lineSeg1 = pts_L[idx1];
							_lineSeg2dEx lineSeg2 = pts_L[idx2];
							jointSegExs(ref lineSeg1, ref lineSeg2);
							pts_L[idx1] = lineSeg1;
							pts_L[idx2] = lineSeg2;
						}
					}

				}
				// Regions with no straight lines are dropped, so retBoxes stays aligned with
				// retLst for fullAreaZu.
				if (pts_L.Count > 0)
				{
					retLst.Add(pts_L.Select(it => it.segEx).ToList());
					retBoxes.Add(boxes[m].Item1);
				}
			}

			// Keys of areaTypes are indices into retLst, the boxes of the parts kept.
			Dictionary<int, _areaDir> areaTypes = fullAreaZu(retBoxes);
			return Tuple.Create(retLst, areaTypes);
		}

		private void jointLineGroup(Dictionary<int, int> dicGrp, int key1, int key2, int grp)
		{
			dicGrp[key1] = grp;
			dicGrp[key2] = grp;
		}
		/// <summary>
		/// Merges each group of overlapping segments, split again by hole diameter: a lone segment
		/// is copied, several are replaced by one spanning the lowest start to the highest end at
		/// the first one's cross coordinate, e.g. horizontal y=5 pieces 0-10 and 8-20 become 0-20.
		/// </summary>
		private void grpLines(List<_lineSeg2d> segs, List<int> idxs, ref List<_lineSeg2d> segJoints)
		{
			if (idxs.Count() == 0 || segs[idxs[0]].dir.Equals(_lineDir.Other))
				return;
			Dictionary<double, List<int>> dicGrp = idxs.GroupBy(idx => segs[idx].hole_diameter).ToDictionary(p => p.Key, p => p.ToList());
			foreach (KeyValuePair<double, List<int>> pair in dicGrp)
			{
				List<int> lstIdx = pair.Value;
				if (lstIdx.Count == 1)
				{
					segJoints.Add(segs[lstIdx[0]]);
				}
				else
				{
					_lineSeg2d seg = segs[lstIdx[0]];
					double min = seg.start(), max = seg.end();
					foreach (int idx in lstIdx)
					{
						if (min > segs[idx].start())
							min = segs[idx].start();
						if (max < segs[idx].end())
							max = segs[idx].end();
					}
					seg.seg = seg.dir == _lineDir.Horz ?
						lineSeg(new Point2d(min, seg.startY()), new Point2d(max, seg.startY())) :
						lineSeg(new Point2d(seg.startX(), min), new Point2d(seg.startX(), max));
					segJoints.Add(seg);
				}
			}
		}
		bool isOtherSeg(_lineSeg2d seg)
		{
			return seg.dir == _lineDir.Other;
		}
		bool isNotCenterSeg(_lineSeg2d seg)
		{
			return isOtherSeg(seg) || !seg.isCenter;
		}
		/// <summary>
		/// セグメントリストをジョイントする
		/// </summary>
		/// <param name="segs"></param>
		/// <param name="segCond">分離するセグメントの条件</param>
		/// <param name="overLapCond">ジョイントするセグメントの条件</param>
		/// <returns></returns>
		List<_lineSeg2d> jointLines(List<_lineSeg2d> segs, Predicate<_lineSeg2d> segCond, Func<_lineSeg2d, _lineSeg2d, bool> overLapCond)
		{
			// Segments meeting segCond pass through untouched; only the rest are grouped.
			List<_lineSeg2d> segsRet = segs.Where(s => { return segCond(s); }).ToList();
			List<_lineSeg2d> segsJ = segs.Where(s => { return !segCond(s); }).ToList();
			// Group number 0 means not yet grouped.
			Dictionary<int, int> dicIdx2Grp = segsJ.Select((s, i) => Tuple.Create(i, 0)).ToDictionary(it => it.Item1, it => it.Item2);//Each segment's joint group
			for (int i = 0; i < segsJ.Count() - 1; i++)
			{
				_lineSeg2d iSeg = segsJ[i];
				for (int j = i + 1; j < segsJ.Count(); j++)
				{
					_lineSeg2d jSeg = segsJ[j];
					if (overLapCond(iSeg, jSeg))
					{
						int group_i = dicIdx2Grp[i], group_j = dicIdx2Grp[j];
						if (group_i == 0)//The group that i was not set
						{
							if (group_j == 0)//The group that j was not set
								jointLineGroup(dicIdx2Grp, i, j, dicIdx2Grp.Values.Max() + 1);
							else
								dicIdx2Grp[i] = group_j;
						}
						else
						{
							if (group_j == 0)//The group that j was not set
								dicIdx2Grp[j] = group_i;
							else
							{
								// Both segments already belong to groups, so every member of j's
								// group is relabelled to i's group.
								dicIdx2Grp.Where(pair => pair.Value == group_j).ToList().Select(pair => pair.Key).ToList().ForEach(idx => dicIdx2Grp[idx] = group_i);
							}
						}
					}
				}
			}
			// Segments that overlapped nothing are kept as they are.
			dicIdx2Grp.Where(pair => pair.Value == 0).ToList().ForEach(pair => segsRet.Add(segsJ[pair.Key]));
			foreach (List<int> keys in dicIdx2Grp.Where(pair => pair.Value > 0).GroupBy(p => p.Value, p => p).ToDictionary(g => g.Key, g => g.Select(pp => pp.Key).ToList()).Values)
			{
				grpLines(segsJ, keys, ref segsRet);
			}

			return segsRet;
		}
		/// <summary>
		/// Adds the layer with the given color index when missing and returns whether its id is
		/// valid; when the layer already exists the transaction is disposed without commit and true
		/// is returned.
		/// </summary>
		private bool createLayer(Database db, string sLayerName, short nColorIdx = 255)
		{
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				LayerTable layTbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
				if (!layTbl.Has(sLayerName))
				{
					LayerTableRecord layTblRec = new LayerTableRecord();
					layTblRec.Name = sLayerName;
					layTblRec.Color = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, nColorIdx);
					layTbl.UpgradeOpen();
					ObjectId layId = layTbl.Add(layTblRec);
					tr.AddNewlyCreatedDBObject(layTblRec, true);
					tr.Commit();
					return !layId.IsNull;
				}
			}
			return true;
		}
		/// <summary>
		/// Selects lines, lightweight polylines and arcs whose layer matches LAYER_CHECK using a
		/// selection filter; an unsuccessful selection gives an empty collection.
		/// </summary>
		private ObjectIdCollection getAllLines(Editor edt)
		{
			TypedValue[] tv = new TypedValue[]
			{
				new TypedValue((int)DxfCode.LayerName, LAYER_CHECK),
                new TypedValue((int)DxfCode.Start, "LWPOLYLINE,LINE,ARC")
			};
			SelectionFilter sf = new SelectionFilter(tv);
			PromptSelectionResult pr = edt.SelectAll(sf);
			return (pr.Status == PromptStatus.OK) ? new ObjectIdCollection(pr.Value.GetObjectIds()) : new ObjectIdCollection();
		}
		/// <summary>
		/// Collects every multileader in model space whatever its layer, plus lines, polylines and
		/// arcs on the check layers; objects on locked layers are opened as well.
		/// </summary>
		private ObjectIdCollection getAllLines(Database db)
		{
			ObjectIdCollection ret = new ObjectIdCollection();
			List<string> layer_chk = LAYER_CHECK.Split(',').Select(item => item.ToUpper()).ToList();
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
				BlockTableRecord blkTblRec = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
				foreach (ObjectId id in blkTblRec)
				{
					Entity ent = (tr.GetObject(id, OpenMode.ForRead, false, true) as Entity);
					if (ent is MLeader)
						ret.Add(id);
					else if (layer_chk.Contains(ent.Layer.ToUpper()))
					{
						if (ent is Line || ent is Polyline || ent is Arc)
						{
							ret.Add(id);
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Needs the shared transaction fields; collects rounded centers of arcs and circles on the
		/// check layers whose line type name starts with HIDDEN.
		/// </summary>
		private List<_hiddenCircleArc> getAllHiddenCirArc()
		{
			List<_hiddenCircleArc> ret = new List<_hiddenCircleArc>();
			if (m_tr == null || m_db == null || m_blkTblRec == null)
				return new List<_hiddenCircleArc>();
			List<string> layer_chk = LAYER_CHECK.Split(',').Select(item => item.ToUpper()).ToList();
			foreach (ObjectId id in m_blkTblRec)
			{
				Entity ent = (m_tr.GetObject(id, OpenMode.ForRead, false, true) as Entity);
				if (ent == null)
					continue;
				if (layer_chk.Contains(ent.Layer.ToUpper()))
				{
					if (getLineType(ent).ToUpper().StartsWith("HIDDEN"))
					{
						if (ent is Arc)
							ret.Add(new _hiddenCircleArc(pt3_2((ent as Arc).Center)));
						else if (ent is Circle)
							ret.Add(new _hiddenCircleArc(pt3_2((ent as Circle).Center)));
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Collects rounded hidden lines on the check layers, used to drop center lines that cross
		/// them.
		/// </summary>
		private List<LineSegment2d> getAllHiddenLines()
		{
			List<LineSegment2d> ret = new List<LineSegment2d>();
			if (m_tr == null || m_db == null || m_blkTblRec == null)
				return new List<LineSegment2d>();
			List<string> layer_chk = LAYER_CHECK.Split(',').Select(item => item.ToUpper()).ToList();
			foreach (ObjectId id in m_blkTblRec)
			{
                Line line = (m_tr.GetObject(id, OpenMode.ForRead, false, true) as Line);
				if (line == null)
					continue;
				if (layer_chk.Contains(line.Layer.ToUpper()))
				{
					if (getLineType(line).ToUpper().StartsWith("HIDDEN"))
						ret.Add(new LineSegment2d(pt3_2(line.StartPoint), pt3_2(line.EndPoint)));
				}
			}
			return ret;
		}
		/// <summary>
		/// The entity's line type name; ByLayer gives the line type of its layer.
		/// </summary>
		private string getLineType(Entity ent)
		{
			// The comparison with ByLayer ignores case.
			if (string.Compare(ent.Linetype, "ByLayer", true) != 0)
				return ent.Linetype;
			LayerTableRecord layer = ent.LayerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
			LinetypeTableRecord lineType = layer.LinetypeObjectId.GetObject(OpenMode.ForRead) as LinetypeTableRecord;
			return lineType.Name;
		}
		/// <summary>
		/// Skips lines no longer than DIS_TOL and hidden lines; folds the angle into [0, pi), so
		/// 3pi/2 becomes pi/2 (vertical) and an angle just below pi still counts as horizontal.
		/// </summary>
		private void getLine(Line line, List<_lineSeg2dEx> lstSegs)
		{
			if (line.Length <= DIS_TOL)
				return;
			double angle = scaleRange(line.Angle, 0.0, Math.PI, true);
			bool isHorz = equal_Angle(angle, 0.0) || equal_Angle(angle, -Math.PI) || equal_Angle(angle, Math.PI) ? true : false;
			bool isVert = !isHorz && (equal_Angle(angle, Math.PI / 2.0) || equal_Angle(angle, -Math.PI / 2.0)) ? true : false;
			string sLineType = getLineType(line);
			if (sLineType.ToUpper().StartsWith("HIDDEN"))
				return;
			bool isCenter = string.Compare(sLineType, LINETYPE_HOLE, true) == 0;
			double holeDiameter = 0;
			// Only the first string value is parsed; an unparsable value leaves the diameter at 0.
			ResultBuffer resBuffer = line.GetXDataForApplication(XDATA_HOLE_DIAMETER_APP);
			if (resBuffer != null)
			{
				foreach (TypedValue tp in resBuffer.AsArray())
				{
					if (tp.TypeCode == 1000)
					{
						try
						{
							holeDiameter = Convert.ToDouble(tp.Value);
						}
						catch
						{

						}
						break;
					}
				}
			}
			// Horizontal and vertical lines are stored minimum point first; other lines are
			// ordered left to right so the line itself is kept.
			_lineSeg2d lineSeg2d = new _lineSeg2d((isHorz || isVert) ? lineSeg(pt3_2(line.StartPoint), pt3_2(line.EndPoint)) : lineSegDiagol(pt3_2(line.StartPoint), pt3_2(line.EndPoint)), isCenter, isHorz ? _lineDir.Horz : (isVert ? _lineDir.Vert : _lineDir.Other), holeDiameter);
			_lineSeg2dEx segEx = new _lineSeg2dEx(lineSeg2d, true);
			lstSegs.Add(segEx);
		}
		/// <summary>
		/// Stores only the chord between the arc's endpoints, as an Other segment flagged as not a
		/// line; very short or barely curved arcs are skipped.
		/// </summary>
		private void getArc(Arc arc, List<_lineSeg2dEx> lstSegs)
		{
			if (arc.Length <= DIS_TOL || arc.TotalAngle <= ANGLE_TOL)
				return;

			_lineSeg2d seg = new _lineSeg2d(new LineSegment2d(pt3_2(arc.StartPoint), pt3_2(arc.EndPoint)), false, _lineDir.Other, 0);
			_lineSeg2dEx segEx = new _lineSeg2dEx(seg, false);
			lstSegs.Add(segEx);
		}
		/// <summary>
		/// Explodes a clone into lines and arcs and reads those; when exploding fails the polyline
		/// contributes nothing, and each exploded piece is disposed after reading.
		/// </summary>
		private void getLineFromPoly(Polyline poly, List<_lineSeg2dEx> lstSegs)
		{
			Polyline polyLine = (Polyline)poly.Clone();
			if (!polyLine.IsWriteEnabled)
				polyLine.UpgradeOpen();
			DBObjectCollection objSub = new DBObjectCollection();
			try
			{
				polyLine.Explode(objSub);
			}
			catch
			{
				return;
			}
			finally
			{
				polyLine.Dispose();
			}
			foreach (Entity ent in objSub)
			{
				if (ent is Line)
				{
					Line line = ent as Line;
					getLine(line, lstSegs);
				}
				else if (ent is Arc)
				{
					Arc arc = ent as Arc;
					getArc(arc, lstSegs);
				}
				ent.Dispose();
			}
		}
		/// <summary>
		/// Leaders without text are skipped; m_leaderArrowSize takes each leader's arrow size, so
		/// the last leader read sets it.
		/// </summary>
		private void getHoleLeader(MLeader ml, List<_holeLeader> lstLeaders)
		{
			MText mtext = ml.MText;
			if (mtext == null)
				return;
			Extents3d ext = mtext.GeometricExtents;
			Extents2d ext_mtext = new Extents2d(pt3_2(ext.MinPoint), pt3_2(ext.MaxPoint));
			m_leaderArrowSize = ml.ArrowSize;
			lstLeaders.Add(new _holeLeader(ml.ObjectId, ext_mtext, pt3_2(ml.GetFirstVertex(0))));
		}
		private List<_lineSeg2dEx> lineIDs2Segs(Database db, ObjectIdCollection ids)
		{
			List<_lineSeg2dEx> lstSegs = new List<_lineSeg2dEx>();
			List<_holeLeader> lstHoleLeader = new List<_holeLeader>();
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				foreach (ObjectId id in ids)
				{
					Entity ent = (tr.GetObject(id, OpenMode.ForRead, false, true) as Entity);
					if (ent is Line)
					{
						getLine(ent as Line, lstSegs);
					}
					else if (ent is Arc)
					{
						getArc(ent as Arc, lstSegs);
					}
					else if (ent is Polyline)
					{
						getLineFromPoly(ent as Polyline, lstSegs);
					}
					else if (ent is MLeader)
					{
						getHoleLeader(ent as MLeader, lstHoleLeader);
					}
				}
			}
			//Attach the hole leaders to the center lines
			for (int i = 0; i < lstSegs.Count; i++)
			{
				_lineSeg2d seg = lstSegs[i].segEx;
				if (seg.isCenter)
				{
					foreach (_holeLeader hl in lstHoleLeader)
					{
						if (seg.seg.IsOn(hl.arrow_head, SYS_TOL))
						{
							_holeLeader tmpLeader = hl;
							seg.leader = tmpLeader;
							lstSegs[i] = new _lineSeg2dEx(seg,lstSegs[i].bLine);
							lstHoleLeader.Remove(hl);
							break;
						}
					}
				}
			}

			return lstSegs;
		}
		/// <summary>
		/// Parallel horizontal or vertical pairs are left unchanged; otherwise the intersection
		/// (real, or of the extended lines) is rounded and replaces the nearer end of each segment,
		/// e.g. (0,0)-(10,0) and (12,2)-(12,20) become (0,0)-(12,0) and (12,0)-(12,20).
		/// </summary>
		private void jointSegExs(ref _lineSeg2dEx segEx1, ref _lineSeg2dEx segEx2)
		{
			if (segEx1.segEx.dir != _lineDir.Other && segEx1.segEx.dir == segEx2.segEx.dir)
				return;
			LineSegment2d seg1 = segEx1.segEx.seg, seg2 = segEx2.segEx.seg;
			Point2d[] intersects = seg1.IntersectWith(seg2, SYS_TOL);
			Point2d ptInsec = intersects.Length >= 1 ? roundPt(intersects[0]) : roundPt(intersecSegs(seg1, seg2));
			segEx1.segEx.seg = seg1.StartPoint.GetDistanceTo(ptInsec) > seg1.EndPoint.GetDistanceTo(ptInsec) ?
				new LineSegment2d(seg1.StartPoint, ptInsec) : new LineSegment2d(ptInsec, seg1.EndPoint);
			segEx2.segEx.seg = seg2.StartPoint.GetDistanceTo(ptInsec) > seg2.EndPoint.GetDistanceTo(ptInsec) ?
				new LineSegment2d(seg2.StartPoint, ptInsec) : new LineSegment2d(ptInsec, seg2.EndPoint);
		}
		/// <summary>
		/// True when segCheck runs across the two parallel edges (perpendicular to them) and its
		/// box touches their combined box, i.e. a center line passing through the band between
		/// them.
		/// </summary>
		private bool intersectCenterLine(_lineSeg2d seg1, _lineSeg2d seg2, _lineSeg2d segCheck)
		{
			if (seg1.dir != seg2.dir || seg1.dir == _lineDir.Other || segCheck.dir == _lineDir.Other || seg1.dir == segCheck.dir)
				return false;
			return isInterSectBox(segExt(segCheck.seg), boxCombine(segExt(seg1.seg), segExt(seg2.seg)));
		}
		/// <summary>
		/// True when the point lies on the segment but away from both ends by more than DIS_TOL.
		/// </summary>
		private bool isStepPoint(_lineSeg2d seg, Point2d pt)
		{
			if (seg.seg.IsOn(pt, SYS_TOL))
			{
				double dis = pt.GetDistanceTo(seg.seg.StartPoint);
				if (!equal_Dis(dis, seg.seg.Length) && !equal_Dis(dis, 0.0))
					return true;
			}
			return false;
		}
		/// <summary>
		/// True when segCheck links interior points of the two parallel edges, a step edge spanning
		/// the band.
		/// </summary>
		private bool isStepSeg(_lineSeg2d seg1, _lineSeg2d seg2, _lineSeg2d segCheck)
		{
			if (seg1.dir != seg2.dir || seg1.dir == _lineDir.Other || segCheck.dir == _lineDir.Other || seg1.dir == segCheck.dir)
				return false;
			return (isStepPoint(seg1, segCheck.seg.StartPoint) && isStepPoint(seg2, segCheck.seg.EndPoint)) || (isStepPoint(seg2, segCheck.seg.StartPoint) && isStepPoint(seg1, segCheck.seg.EndPoint));
		}
		/// <summary>
		/// Builds the segment from component minima to maxima; that orders horizontal and vertical
		/// ends but would turn a falling diagonal (0,10)-(10,0) into (0,0)-(10,10), so diagonals
		/// use lineSegDiagol.
		/// </summary>
		private LineSegment2d lineSeg(Point2d ptS, Point2d ptE)
		{
			double x1 = Math.Min(ptS.X, ptE.X), y1 = Math.Min(ptS.Y, ptE.Y);
			double x2 = Math.Max(ptS.X, ptE.X), y2 = Math.Max(ptS.Y, ptE.Y);
			return new LineSegment2d(new Point2d(x1, y1), new Point2d(x2, y2));
		}
		/// <summary>
		/// Orders the ends by X without changing the line.
		/// </summary>
		private LineSegment2d lineSegDiagol(Point2d ptS, Point2d ptE)
		{
			bool bNormal = ptS.X < ptE.X;
			return new LineSegment2d(bNormal ? ptS : ptE, bNormal ? ptE : ptS);

		}
		private bool isInterSectBox(Extents2d ext1, Extents2d ext2)
		{
			Point2d min1 = ext1.MinPoint, max1 = ext1.MaxPoint, min2 = ext2.MinPoint, max2 = ext2.MaxPoint;
			return intersectRange(min1.X, max1.X, min2.X, max2.X) && intersectRange(min1.Y, max1.Y, min2.Y, max2.Y);
		}
		private bool isInterSectBox(Extents2d ext1, Vector2d move1, Extents2d ext2, Vector2d move2)
		{
			Point2d min1 = ext1.MinPoint + move1, max1 = ext1.MaxPoint + move1,
				min2 = ext2.MinPoint + move2, max2 = ext2.MaxPoint + move2;
			return intersectRange(min1.X, max1.X, min2.X, max2.X) && intersectRange(min1.Y, max1.Y, min2.Y, max2.Y);
		}
		/// <summary>
		/// Shrinks box1 by 0.1 on each side first, so dimension boxes that only share an edge are
		/// not treated as colliding.
		/// </summary>
		private bool isInterSectDimBox(_dimExtents box1, _dimExtents box2)
		{
			Vector2d vBig = new Vector2d(0.1, 0.1);
			return isInterSectBox(new Extents2d(box1.ext.MinPoint + vBig, box1.ext.MaxPoint - vBig), box1.getMove(), box2.ext, box2.getMove());
		}
		private bool isInterSectDimBox(_dimExtents box1, Extents2d ext2)
		{
			Vector2d vBig = new Vector2d(0.1, 0.1);
			return isInterSectBox(new Extents2d(box1.ext.MinPoint + vBig, box1.ext.MaxPoint - vBig), box1.getMove(), ext2, new Vector2d(0.0, 0.0));
		}
		private bool isInterSectBox(Extents2d ext1, Extents2d ext2, Vector2d move1)
		{
			Extents2d extMove = new Extents2d(ext1.MinPoint + move1, ext1.MaxPoint + move1);
			return isInterSectBox(extMove, ext2);
		}
		private Extents2d segExt(LineSegment2d seg)
		{
			double xmin = Math.Min(seg.StartPoint.X, seg.EndPoint.X), xmax = Math.Max(seg.StartPoint.X, seg.EndPoint.X),
				ymin = Math.Min(seg.StartPoint.Y, seg.EndPoint.Y), ymax = Math.Max(seg.StartPoint.Y, seg.EndPoint.Y);
			return new Extents2d(new Point2d(xmin, ymin), new Point2d(xmax, ymax));
		}

		private Extents2d boxCombine(Extents2d ext1, Extents2d ext2)
		{
			double xmin = Math.Min(ext1.MinPoint.X, ext2.MinPoint.X), ymin = Math.Min(ext1.MinPoint.Y, ext2.MinPoint.Y),
				xmax = Math.Max(ext1.MaxPoint.X, ext2.MaxPoint.X), ymax = Math.Max(ext1.MaxPoint.Y, ext2.MaxPoint.Y);
			return new Extents2d(new Point2d(xmin, ymin), new Point2d(xmax, ymax));
		}
		/// <summary>
		/// Same box as segExt.
		/// </summary>
		private Extents2d seg2box(LineSegment2d seg)
		{
			double xmin = Math.Min(seg.StartPoint.X, seg.EndPoint.X), ymin = Math.Min(seg.StartPoint.Y, seg.EndPoint.Y),
				xmax = Math.Max(seg.StartPoint.X, seg.EndPoint.X), ymax = Math.Max(seg.StartPoint.Y, seg.EndPoint.Y);
			return new Extents2d(new Point2d(xmin, ymin), new Point2d(xmax, ymax));
		}
		/// <summary>
		/// Bisects the angle at center between pt1 and pt2 and returns the point DIM_DIS along it;
		/// when the two angles are more than pi apart pi is added, e.g. 350 and 10 degrees average
		/// 180 and become 0 degrees, between them.
		/// </summary>
		private Point2d dimArcPoint(Point2d pt1, Point2d pt2, Point2d center)
		{
			double angS = scaleRange((pt1 - center).Angle, 0.0, 2 * Math.PI, true);
			double angE = scaleRange((pt2 - center).Angle, 0.0, 2 * Math.PI, true);
			double angRet = (angS + angE) / 2.0 + (Math.Abs(angS - angE) > Math.PI ? Math.PI : 0.0);
			return center + toUnitVector(new Vector2d(1.0, 0.0).RotateBy(angRet)) * DIM_DIS;
		}

		/// <summary>
		/// Wraps data into the range by whole range steps; callers pass equal_min true to get [min,
		/// max), e.g. 3pi/2 into [0, pi) gives pi/2.
		/// </summary>
		private double scaleRange(double data, double min, double max, bool equal_min = false, bool equal_max = false)
		{
			double range = max - min;
			while (equal_min ? data < min : data <= min)
				data += range;
			while (equal_max ? data > max : data >= max)
				data -= range;
			return data;
		}

		/// <summary>
		/// Adds a horizontal (rotation 0) or vertical rotated dimension unless one between the same
		/// two points, in either order, already exists; its push direction comes from where the
		/// dimension line point lies relative to pt1, e.g. horizontal from (0,0) to (50,0) with
		/// line point (0,-17.5) is bottom with box (0,-17.5)-(50,-17.5).
		/// </summary>
		ObjectId insertDims2Dwg(Point2d pt1, Point2d pt2, Point2d dimLinePt, bool bHor)
		{
			if (m_db == null || m_tr == null || m_blkTblRec == null)
				return ObjectId.Null;
			foreach (_dimExtents ext in m_lstVH_dimExt)
			{
				if ((pt1.IsEqualTo(ext.pt1, SYS_TOL) && pt2.IsEqualTo(ext.pt2, SYS_TOL)) ||
					(pt1.IsEqualTo(ext.pt2, SYS_TOL) && pt2.IsEqualTo(ext.pt1, SYS_TOL)))
					return ObjectId.Null;
			}
			RotatedDimension rotated = new RotatedDimension();
			rotated.SetDatabaseDefaults(m_db);
			rotated.DimLinePoint = pt2_3(dimLinePt);
			rotated.XLine1Point = pt2_3(pt1);
			rotated.XLine2Point = pt2_3(pt2);
			rotated.Rotation = bHor ? Math.PI * 0.0 : Math.PI / 2.0;
			if (m_bCreatedDimLayer == true)
				rotated.Layer = LAYER_DIM;
			ObjectId id = m_blkTblRec.AppendEntity(rotated);
			if (bHor == false)
				m_lstVertDim.Add(id);
			_moveDir mDir = bHor ? (dimLinePt.Y > pt1.Y ? _moveDir.top : _moveDir.bottom) : (dimLinePt.X > pt1.X ? _moveDir.right : _moveDir.left);
			Point2d dimPt1 = new Point2d(bHor ? pt1.X : dimLinePt.X, bHor ? dimLinePt.Y : pt1.Y);
			Point2d dimPt2 = new Point2d(bHor ? pt2.X : dimLinePt.X, bHor ? dimLinePt.Y : pt2.Y);
			LineSegment2d dimSeg = lineSeg(dimPt1, dimPt2);
			Extents2d dimExt = segExt(dimSeg);
			m_lstVH_dimExt.Add(new _dimExtents(id, dimExt, mDir, pt1, pt2));
			m_tr.AddNewlyCreatedDBObject(rotated, true);
			m_nDimInsert++;
			return id;
		}

		/// <summary>
		/// Adds an aligned dimension and records its geometric extents as an obstacle; no duplicate
		/// check is made here.
		/// </summary>
		private void insertDiagolDims2Dwg(Point2d dlp, Point2d x1p, Point2d x2p)
		{
			AlignedDimension aligned = new AlignedDimension();
			aligned.SetDatabaseDefaults(m_db);
			aligned.DimLinePoint = pt2_3(dlp);
			aligned.XLine1Point = pt2_3(x1p);
			aligned.XLine2Point = pt2_3(x2p);
			if (m_bCreatedDimLayer == true)
				aligned.Layer = LAYER_DIM;
			Extents3d ext = aligned.GeometricExtents;
			Extents2d dimExt = new Extents2d(pt3_2(ext.MinPoint), pt3_2(ext.MaxPoint));
			m_lstVH_ext.Add(dimExt);
			m_blkTblRec.AppendEntity(aligned);
			m_tr.AddNewlyCreatedDBObject(aligned, true);
			m_nDimInsert++;
		}
		/// <summary>
		/// For two parallel diagonal edges, dimensions the longer one on the side away from the
		/// shorter one's end; when center lines cross it the offset doubles and a chain runs from
		/// its start to each crossing in order of distance, and angular dimensions are added where
		/// horizontal or vertical edges meet the diagonals' ends.
		/// </summary>
		private void insertDiagolDims2Dwg(_lineSeg2d line1, _lineSeg2d line2, List<_lineSeg2d> lstSegs)
		{
			if (line1.dir != _lineDir.Other || !line1.seg.IsParallelTo(line2.seg, new Tolerance(0.001, 0.001)))
				return;
			if (m_db == null || m_tr == null || m_blkTblRec == null)
				return;
			LineSegment2d segMax = line1.seg.Length > line2.seg.Length ? line1.seg : line2.seg, segMin = line1.seg.Length > line2.seg.Length ? line2.seg : line1.seg;
			List<_lineSeg2d> lstParallel = lstSegs.FindAll(s => s.isCenter && ((LinearEntity2d)s.seg).IntersectWith(segMax, SYS_TOL).Length != 0).ToList();
			Vector2d v2d = toUnitVector((segMax.EndPoint - segMax.StartPoint).RotateBy(Math.PI / 2.0)) * DIM_DIS;
			Point2d ptD1 = segMax.EndPoint + v2d * (lstParallel.Count > 0 ? 2 : 1), ptD2 = segMax.EndPoint - v2d * (lstParallel.Count > 0 ? 2 : 1);
			bool bFar = ptD1.GetDistanceTo(segMin.EndPoint) > ptD2.GetDistanceTo(segMin.EndPoint);
			Point2d dimStart = bFar ? ptD1 : ptD2;
			insertDiagolDims2Dwg(dimStart, segMax.StartPoint, segMax.EndPoint);
			lstParallel.Sort((it1, it2) => { return it1.seg.GetDistanceTo(segMax.StartPoint).CompareTo(it2.seg.GetDistanceTo(segMax.StartPoint)); });
			if (lstParallel.Count > 0)
				insertDiagolDims2Dwg(segMax.StartPoint + (bFar ? 1.0 : -1.0) * v2d, segMax.StartPoint, lstParallel[0].nearer(segMax.StartPoint));
			for (int i = 1; i < lstParallel.Count; i++)
			{
				Point2d ptPre = lstParallel[i - 1].nearer(segMax.StartPoint);
				Point2d ptAfter = lstParallel[i].nearer(segMax.StartPoint);
				insertDiagolDims2Dwg(ptPre + (bFar ? 1.0 : -1.0) * v2d, ptPre, ptAfter);
			}
			bool[] bStart = new bool[] { false, true };
			foreach (bool startPoint in bStart)
			{
				Point2d pt12 = startPoint ? line1.seg.StartPoint : line1.seg.EndPoint, pt21 = !startPoint ? line1.seg.StartPoint : line1.seg.EndPoint,
					pt11 = startPoint ? line2.seg.StartPoint : line2.seg.EndPoint, pt22 = !startPoint ? line2.seg.StartPoint : line2.seg.EndPoint;
				bool bS1 = false, bS2 = false;
				// bS1 and bS2 are assigned inside the predicates; FindIndex stops at the first
				// match, so for a found segment they tell whether it starts at the corner.
				int seg1Idx = lstSegs.FindIndex(s => s.dir != _lineDir.Other && ((bS1 = s.seg.StartPoint.IsEqualTo(pt12, SYS_TOL)) || s.seg.EndPoint.IsEqualTo(pt12, SYS_TOL))), seg2Idx = lstSegs.FindIndex(s => s.dir != _lineDir.Other && ((bS2 = s.seg.StartPoint.IsEqualTo(pt11, SYS_TOL)) || s.seg.EndPoint.IsEqualTo(pt11, SYS_TOL)));
				if (seg1Idx != seg2Idx && seg1Idx != -1 && seg2Idx != -1 && bS1 == bS2)
				{
					// Far ends of the two adjacent straight edges, giving the second leg of each
					// angle.
					Point2d pt1 = bS1 ? lstSegs[seg1Idx].seg.EndPoint : lstSegs[seg1Idx].seg.StartPoint, pt2 = bS2 ? lstSegs[seg2Idx].seg.EndPoint : lstSegs[seg2Idx].seg.StartPoint;
					Point2d p3 = dimArcPoint(pt21, pt1, pt12), p4 = dimArcPoint(pt22, pt2, pt11);
					// When line1's arc point falls closer to line2's corner than DIM_DIS, line2's
					// corner is dimensioned instead.
					if (p3.GetDistanceTo(pt11) < p4.GetDistanceTo(pt11))
					{
						p3 = p4;
						pt12 = pt11;
						pt21 = pt22;
						pt1 = pt2;
					}
					LineAngularDimension2 angularDim = new LineAngularDimension2();
					angularDim.SetDatabaseDefaults(m_db);
					angularDim.XLine1Start = pt2_3(pt12);
					angularDim.XLine1End = pt2_3(pt21);
					angularDim.XLine2Start = pt2_3(pt12);
					angularDim.XLine2End = pt2_3(pt1);
					angularDim.ArcPoint = pt2_3(p3);
					if (m_bCreatedDimLayer == true)
						angularDim.Layer = LAYER_DIM;
					m_blkTblRec.AppendEntity(angularDim);
					m_tr.AddNewlyCreatedDBObject(angularDim, true);
					m_nDimInsert++;
				}
			}
		}

		/// <summary>
		/// Among points whose X (findY) or Y equals coord within DIS_TOL, returns the one closest
		/// to other in the remaining coordinate; false when none match.
		/// </summary>
		private bool findPoint(ref Point2d pt, List<Point2d> pts, double coord, double other, bool findY)
		{
			List<Point2d> lstMix = pts.Where(f => equal_Dis(findY ? f.X : f.Y, coord)).ToList();
			if (lstMix.Count == 0)
				return false;
			lstMix.Sort((x, y) => { return findY ? Math.Abs(x.Y - other).CompareTo(Math.Abs(y.Y - other)) : Math.Abs(x.X - other).CompareTo(Math.Abs(y.X - other)); });
			other = findY ? lstMix[0].X : lstMix[0].Y;
			pt = lstMix[0];
			return true;
		}
		private void add2Item<T>(List<T> lst, T item1, T item2)
		{
			lst.Add(item1);
			lst.Add(item2);
		}

		/// <summary>
		/// For dimX the Y gap between the two points, otherwise the X gap; insertDimBound prefers
		/// small gaps.
		/// </summary>
		private double dimLength(Tuple<_PointOnLine, _PointOnLine> dim, bool dimX)
		{
			return Math.Abs(dimX ? dim.Item1.pos.Y - dim.Item2.pos.Y : dim.Item1.pos.X - dim.Item2.pos.X);
		}
		/// <summary>
		/// Builds a probe of length ext from the point (negative goes left or down, normalized by
		/// lineSeg) along the extension direction and reports whether it strictly crosses any
		/// segment.
		/// </summary>
		private bool dimExtentIntersect(List<_lineSeg2d> lstSegs, _PointOnLine pt, bool dimX, double ext)
		{
			_lineSeg2d seg = !dimX ? new _lineSeg2d(lineSeg(pt.pos, new Point2d(pt.pos.X + ext, pt.pos.Y)), false, _lineDir.Horz, 0.0) : new _lineSeg2d(lineSeg(pt.pos, new Point2d(pt.pos.X, pt.pos.Y + ext)), false, _lineDir.Vert, 0.0);
			return lstSegs.FindIndex(s => intersectSegsEx(s, seg)) >= 0;
		}
		private bool dimExtentsIntersect(List<_lineSeg2d> lstSegs, _PointOnLine pt1, _PointOnLine pt2, bool dimX, double ext)
		{
			double dim = dimLength(Tuple.Create(pt1, pt2), dimX);
			// The probe is lengthened by the gap between the points and points toward the minimum
			// side when pt1 is a minimum end, e.g. dimX, bYMin, gap 5, ext 17.5 gives -22.5.
			ext = dimX ? pt1.bYMin ? -ext - dim : ext + dim : pt1.bXMin ? -ext - dim : ext + dim;
			return dimExtentIntersect(lstSegs, pt1, dimX, ext) || dimExtentIntersect(lstSegs, pt2, dimX, ext);
		}
		/// <summary>
		/// Pairs points at coordinate d1 with points at d2 when either is free or both have the
		/// same minimum flag, and whose extension lines cross no outline; if that leaves the list
		/// empty, pairs are added without the crossing test.
		/// </summary>
		private void getDimsPotential(List<_lineSeg2d> lstSegs, double d1, double d2, List<_PointOnLine> lstPts, List<Tuple<_PointOnLine, _PointOnLine>> lstDimsPotential, bool dimX, double ext)
		{
			if (d1 == d2)
				return;
			List<_PointOnLine> pts1 = lstPts.Where(pt => equal_Dis(dimX ? pt.pos.X : pt.pos.Y, d1)).ToList();
			List<_PointOnLine> pts2 = lstPts.Where(pt => equal_Dis(dimX ? pt.pos.X : pt.pos.Y, d2)).ToList();
			foreach (_PointOnLine pt in pts1)
			{
				var query = pts2.Where(item => (pt.bFree || item.bFree || (dimX ? item.bYMin == pt.bYMin : item.bXMin == pt.bXMin)) && !dimExtentsIntersect(lstSegs, pt, item, dimX, ext));
				lstDimsPotential.AddRange(query.Select(item => Tuple.Create(pt, item)).ToList());
			}
			if (lstDimsPotential.Count == 0)
			{
				foreach (_PointOnLine pt in pts1)
				{
					lstDimsPotential.AddRange(pts2.Where(item => pt.bFree || item.bFree || (dimX ? item.bYMin == pt.bYMin : item.bXMin == pt.bXMin)).Select(item => Tuple.Create(pt, item)).ToList());
				}
			}
		}
		/// <summary>
		/// Dimensions the gap between two parallel center lines at their max or min ends, with the
		/// dimension line beyond maxT or minT by nScaleDist * DIM_DIS; horizontal centers give a
		/// vertical dimension, e.g. ends at x=100, maxT 100, scale 2 and 17.5 put the line at
		/// x=135.
		/// </summary>
		private ObjectId insertDim_Center2Center(_lineSeg2d seg1, _lineSeg2d seg2, double minT, double maxT, bool bMaxPrior, int nScaleDist)
		{
			if (seg1.dir == _lineDir.Other)
				return ObjectId.Null;
			bool bHorz = seg1.dir == _lineDir.Horz;
			bool bnMax = bMaxPrior;
			Point2d pos = seg1.getPoint(bnMax), pos2 = seg2.getPoint(bnMax);
			double prt = bnMax ? DIM_DIS : -DIM_DIS;
			prt *= nScaleDist;
			Point2d ept;
			ept = new Point2d(!bHorz ? pos.X : (bnMax ? maxT : minT) + prt, bHorz ? pos.Y : (bnMax ? maxT : minT) + prt);
			return insertDims2Dwg(pos, pos2, ept, !bHorz);
		}
		private ObjectId insertDim_Center2T(_lineSeg2d center, Point2d ptT, bool bMaxPrior, int nScaleDist)
		{
			// Here bHorz is true when the center line is not horizontal, so a vertical center gets
			// a horizontal dimension from ptT to its chosen end, offset across from ptT.
			bool bHorz = center.dir != _lineDir.Horz;
			Point2d pos2 = new Point2d(bHorz ? ptT.X : ptT.X + nScaleDist * (bMaxPrior ? DIM_DIS : -DIM_DIS), bHorz ? ptT.Y + nScaleDist * (bMaxPrior ? DIM_DIS : -DIM_DIS) : ptT.Y);
			return insertDims2Dwg(ptT, center.getPoint(bMaxPrior), pos2, bHorz);
		}
		private void insertDim_Center2T(Point2d ptT, Point2d ptCenter, bool bMinPoint, bool bHor, bool bOnlyOneCenter)
		{//make dim line as close to center as possible
			// The offset is doubled unless only one center exists or the center lies on the
			// greater side of ptT.
			double sign = bOnlyOneCenter ? 1 : (bHor ? ptCenter.X > ptT.X ? 1 : 2 : ptCenter.Y > ptT.Y ? 1 : 2);
			Point2d ep = new Point2d(bHor ? ptT.X : ptT.X + sign * (bMinPoint ? -DIM_DIS : DIM_DIS), bHor ? ptT.Y + sign * (bMinPoint ? -DIM_DIS : DIM_DIS) : ptT.Y);
			insertDims2Dwg(ptT, ptCenter, ep, bHor);
		}
		/// <summary>
		/// Finds outline vertices on the ends of the two edges that could anchor a dimension to the
		/// center line: one list near its end (non-minimum points) and one near its start; each
		/// keeps the points nearest along the center line, sorted by their offset across it.
		/// </summary>
		private void insertDim_Center2T(List<_PointOnLine> lstPts, _lineSeg2d center, _lineSeg2d seg1, _lineSeg2d seg2, List<Tuple<_PointOnLine, double, double>> lstPosPotentials, List<Tuple<_PointOnLine, double, double>> lstPosPotentials1, bool bMaxPrior)
		{
			if (center.dir == _lineDir.Other)
				return;
			bool centerIsHor = center.dir == _lineDir.Horz;
			List<double> sCoord = new List<double>();
			sCoord.Add(centerIsHor ? seg1.startY() : seg1.startX());
			sCoord.Add(centerIsHor ? seg1.endY() : seg1.endX());
			sCoord.Add(centerIsHor ? seg2.startY() : seg2.startX());
			sCoord.Add(centerIsHor ? seg2.endY() : seg2.endX());
			// Item2 is the distance from the center line's end measured along the center line's
			// direction, Item3 the distance across it.
			List<Tuple<_PointOnLine, double, double>> ptsPotential = lstPts.FindAll(pos => (centerIsHor ? !pos.bXMin : !pos.bYMin) && !(sCoord.FindIndex(it => equal_Dis(it, centerIsHor ? pos.pos.Y : pos.pos.X)) < 0)).Select(pos => (Tuple.Create(pos, round(Math.Abs(!centerIsHor ? pos.pos.Y - center.endY() : pos.pos.X - center.endX())), round(Math.Abs(centerIsHor ? pos.pos.Y - center.endY() : pos.pos.X - center.endX()))))).ToList();
			List<Tuple<_PointOnLine, double, double>> ptsPotential1 = lstPts.FindAll(pos => (centerIsHor ? pos.bXMin : pos.bYMin) && !(sCoord.FindIndex(it => equal_Dis(it, centerIsHor ? pos.pos.Y : pos.pos.X)) < 0)).Select(pos => (Tuple.Create(pos, round(Math.Abs(!centerIsHor ? pos.pos.Y - center.startY() : pos.pos.X - center.startX())), round(Math.Abs(centerIsHor ? pos.pos.Y - center.startY() : pos.pos.X - center.startX()))))).ToList();
			if (ptsPotential.Count() == 0 && ptsPotential1.Count() == 0)
				return;

			ptsPotential.Sort((it1, it2) => { return it1.Item2.CompareTo(it2.Item2); });
			if (ptsPotential.Count > 0)
			{
				ptsPotential = ptsPotential.FindAll(F => equal_Dis(F.Item2, ptsPotential[0].Item2));
			}
			ptsPotential.Sort((it1, it2) => { return it1.Item3.CompareTo(it2.Item3); });
			ptsPotential1.Sort((it1, it2) => { return it1.Item2.CompareTo(it2.Item2); });
			if (ptsPotential1.Count > 0)
			{
				ptsPotential1 = ptsPotential1.FindAll(F => equal_Dis(F.Item2, ptsPotential1[0].Item2));
			}
			ptsPotential1.Sort((it1, it2) => { return it1.Item3.CompareTo(it2.Item3); });
			if (ptsPotential.Count == 0)
			{
				lstPosPotentials1.AddRange(ptsPotential1);
				return;
			}
			if (ptsPotential1.Count == 0)
			{
				lstPosPotentials.AddRange(ptsPotential);
				return;
			}
			// When both sides have candidates, bMaxPrior decides which list receives them.
			if (bMaxPrior)
				lstPosPotentials.AddRange(ptsPotential);
			else
				lstPosPotentials1.AddRange(ptsPotential1);
		}

		/// <summary>
		/// Replaces lstAdd with lst when lstAdd is empty or lst's best candidate is nearer (Item2
		/// first, then Item3); bChange reports whether lstAdd was replaced.
		/// </summary>
		void replaceBigger(List<Tuple<_PointOnLine, double, double>> lst, List<Tuple<_PointOnLine, double, double>> lstAdd, ref bool bChange)
		{
			bChange = true;
			if (lstAdd.Count == 0)
			{
				lstAdd.AddRange(lst);
			}
			else if (lst.Count > 0 && (lst[0].Item2 < lstAdd[0].Item2 || (lst[0].Item2 == lstAdd[0].Item2 && lst[0].Item3 < lstAdd[0].Item3)))
			{
				lstAdd.Clear();
				lstAdd.AddRange(lst);
			}
			else
			{
				bChange = false;
			}
		}
		private void insertDim_Center2T(List<_PointOnLine> lstPts, _lineSeg2d center, _lineSeg2d centerLast, _lineSeg2d seg1, _lineSeg2d seg2, bool bOnlyOneCenter, bool bMaxPrior, ref Point2d ptT)
		{
			if (center.dir == _lineDir.Other)
				return;
			List<Tuple<_PointOnLine, double, double>> lstPosPotentials = new List<Tuple<_PointOnLine, double, double>>(), lstPosPotentials1 = new List<Tuple<_PointOnLine, double, double>>();
			List<Tuple<_PointOnLine, double, double>> lstPosPotentialsLast = new List<Tuple<_PointOnLine, double, double>>(), lstPosPotentials1Last = new List<Tuple<_PointOnLine, double, double>>();
			insertDim_Center2T(lstPts, center, seg1, seg2, lstPosPotentials, lstPosPotentials1, bMaxPrior);
			// The last center line is checked separately only when it differs from the first, and
			// the nearer candidates of the two win per side.
			if (center.seg != centerLast.seg)
				insertDim_Center2T(lstPts, centerLast, seg1, seg2, lstPosPotentialsLast, lstPosPotentials1Last, bMaxPrior);
			bool tmp = true;
			replaceBigger(lstPosPotentialsLast, lstPosPotentials, ref tmp);
			replaceBigger(lstPosPotentials1Last, lstPosPotentials1, ref tmp);
			if (lstPosPotentials.Count <= 0 && lstPosPotentials1.Count <= 0)
				return;
			// Start-side candidates win when the end-side list is empty, or when bMaxPrior is set
			// and the start-side list has any; ptT keeps the caller's value when no candidate
			// exists.
			ptT = lstPosPotentials.Count == 0 || (lstPosPotentials1.Count > 0 && bMaxPrior) ? lstPosPotentials1[0].Item1.pos : lstPosPotentials[0].Item1.pos;
		}

		/// <summary>
		/// Counts how many of the pair's two points are among the pins, 0 to 2.
		/// </summary>
		int pointsEqual(List<Point2d> lstPin, Tuple<_PointOnLine, _PointOnLine> tp)
		{
			int counter = 0;
			if (lstPin.FindIndex(it => it.IsEqualTo(tp.Item1.pos, SYS_TOL)) >= 0)
				counter++;
			if (lstPin.FindIndex(it => it.IsEqualTo(tp.Item2.pos, SYS_TOL)) >= 0)
				counter++;
			return counter;
		}
		/// <summary>
		/// Region position flags tested with bitwise and in insertDims2Dwg; right and top force
		/// dimensions to the max side, left and bottom to the min side.
		/// </summary>
		enum _areaDir
		{
			right = 1,
			top = 2,
			left = 4,
			bottom = 8,
			center = 16,
			other = 32
		};
		/// <summary>
		/// Adds the overall dimension across the walked band between the extreme pin coordinates
		/// and returns true when it was placed on the max side, which findNextSeg uses as the side
		/// for center dimensions.
		/// </summary>
		private bool insertDimBound(List<_PointOnLine> lstPts, List<_lineSeg2d> lstSegs, List<Point2d> lstPin, _dimDir forceDir, bool dimX, int nScale)
		{
			if (lstPin.Count == 0)
				return false;
			double coordMin = lstPin.Min(pin => (dimX ? pin.X : pin.Y)) + DIS_TOL, coordMax = lstPin.Max(pin => (dimX ? pin.X : pin.Y)) - DIS_TOL;
			// Drops pins strictly between the extremes; this changes the caller's list.
			lstPin.RemoveAll(pin => (dimX ? pin.X : pin.Y) > coordMin && (dimX ? pin.X : pin.Y) < coordMax);
			List<double> coordSave = lstPin.Select(pt => (dimX ? pt.X : pt.Y)).Distinct().ToList();
			coordSave.Sort();
			if (coordSave.Count <= 1)
				return false;
			List<Tuple<_PointOnLine, _PointOnLine>> lstDimsPotential = new List<Tuple<_PointOnLine, _PointOnLine>>();
			getDimsPotential(lstSegs, coordSave.First(), coordSave.Last(), lstPts, lstDimsPotential, dimX, nScale * DIM_DIS);
			// When the extreme pair yields nothing and the first two coordinates are T_SIZE apart,
			// retries from the second coordinate; the same is done at the far end.
			if (lstDimsPotential.Count == 0 && equal_Dis(coordSave[0] + T_SIZE, coordSave[1]))
				getDimsPotential(lstSegs, coordSave[1], coordSave.Last(), lstPts, lstDimsPotential, dimX, nScale * DIM_DIS);
			if (lstDimsPotential.Count == 0 && equal_Dis(coordSave[coordSave.Count() - 2] + T_SIZE, coordSave.Last()))
				getDimsPotential(lstSegs, coordSave[coordSave.Count() - 2], coordSave.Last(), lstPts, lstDimsPotential, dimX, nScale * DIM_DIS);
			lstDimsPotential = lstDimsPotential.Where(tp => (forceDir == _dimDir.forceMax) ? (dimX ? !tp.Item1.bYMin : !tp.Item1.bXMin) : (forceDir == _dimDir.forceMin ? (dimX ? tp.Item1.bYMin : tp.Item1.bXMin) : true)).ToList();
			if (lstDimsPotential.Count == 0)
				return false;
			lstDimsPotential.Sort((x, y) => { return dimLength(x, dimX).CompareTo(dimLength(y, dimX)); });
			List<Tuple<int, _PointOnLine, _PointOnLine>> ptPotential = lstDimsPotential.Select(dims => Tuple.Create(pointsEqual(lstPin, dims), dims.Item1, dims.Item2)).ToList();
			// OrderByDescending is stable, so among pairs with equal pin counts the shorter gap
			// from the previous sort stays first.
			ptPotential = ptPotential.OrderByDescending(item => item.Item1).ToList();
			Tuple<_PointOnLine, _PointOnLine> dimPotential = Tuple.Create(ptPotential[0].Item2, ptPotential[0].Item3);
			bool bForceMaxDim = false;
			double dimLineX, dimLineY;
			if (dimX)
			{
				dimLineX = dimPotential.Item1.pos.X;
				// When either point is a minimum end the line goes below or left of the lower
				// point, otherwise above or right of the higher one, offset by nScale * DIM_DIS.
				if (dimPotential.Item1.bYMin || dimPotential.Item2.bYMin)
					dimLineY = Math.Min(dimPotential.Item1.pos.Y, dimPotential.Item2.pos.Y) - nScale * DIM_DIS;
				else
				{
					bForceMaxDim = true;
					dimLineY = Math.Max(dimPotential.Item1.pos.Y, dimPotential.Item2.pos.Y) + nScale * DIM_DIS;
				}
			}
			else
			{
				dimLineY = dimPotential.Item1.pos.Y;
				if (dimPotential.Item1.bXMin || dimPotential.Item2.bXMin)
					dimLineX = Math.Min(dimPotential.Item1.pos.X, dimPotential.Item2.pos.X) - nScale * DIM_DIS;
				else
				{
					bForceMaxDim = true;
					dimLineX = Math.Max(dimPotential.Item1.pos.X, dimPotential.Item2.pos.X) + nScale * DIM_DIS;
				}
			}
			insertDims2Dwg(dimPotential.Item1.pos, dimPotential.Item2.pos, new Point2d(dimLineX, dimLineY), dimX);
			return bForceMaxDim;
		}

		/// <summary>
		/// Merges points at the same position: a horizontal segment sets bXMin, a vertical one
		/// bYMin (true at the segment's start), a diagonal sets bFree; a new point gets only the
		/// flag of its own direction.
		/// </summary>
		private void addPointOnLine(List<_PointOnLine> lstPtsOnLines, Point2d pt, bool bStart, _lineDir dir)
		{
			int idx = lstPtsOnLines.FindIndex(item => item.pos.IsEqualTo(pt, SYS_TOL));
			if (idx < 0)
			{
				lstPtsOnLines.Add(new _PointOnLine(pt, dir == _lineDir.Horz ? bStart : false, dir == _lineDir.Vert ? bStart : false, dir == _lineDir.Other? true: false));
			}
			else
			{
				if (dir == _lineDir.Horz)
					lstPtsOnLines[idx] = new _PointOnLine(pt, bStart, lstPtsOnLines[idx].bYMin, lstPtsOnLines[idx].bFree);
				else if (dir == _lineDir.Vert)
					lstPtsOnLines[idx] = new _PointOnLine(pt, lstPtsOnLines[idx].bXMin, bStart, lstPtsOnLines[idx].bFree);
				else
					lstPtsOnLines[idx] = new _PointOnLine(pt, lstPtsOnLines[idx].bXMin, lstPtsOnLines[idx].bYMin, true);
			}
		}
		private void addPointOnLine(List<_PointOnLine> lstPtsOnLines, _lineSeg2d segment)
		{
			addPointOnLine(lstPtsOnLines, segment.seg.StartPoint, true, segment.dir);
			addPointOnLine(lstPtsOnLines, segment.seg.EndPoint, false, segment.dir);
		}
		/// <summary>
		/// At the chosen end of seg finds the first horizontal or vertical segment of the other
		/// axis meeting there; nextStartPoint tells whether that segment starts at the point.
		/// </summary>
		private bool findPerPenSegs(List<_lineSeg2d> lstSegs, _lineSeg2d seg, bool startPoint, ref bool nextStartPoint)
		{
			if (seg.dir == _lineDir.Other)
				return false;
			Point2d pos = startPoint ? seg.seg.StartPoint : seg.seg.EndPoint;
			int segIdx = lstSegs.FindIndex(s => s.dir != _lineDir.Other && s.dir != seg.dir && (pos.IsEqualTo(s.seg.StartPoint, SYS_TOL) || pos.IsEqualTo(s.seg.EndPoint, SYS_TOL)));
			if (segIdx >= 0)
			{
				nextStartPoint = lstSegs[segIdx].seg.StartPoint.IsEqualTo(pos, SYS_TOL);
				return true;
			}
			return false;
		}
		/// <summary>
		/// With Other as dirCheck any horizontal or vertical segment is allowed; otherwise the
		/// given direction or a diagonal.
		/// </summary>
		private bool dirSel(_lineDir dir, _lineDir dirCheck)
		{
			if (dirCheck == _lineDir.Other)
				return dir != _lineDir.Other;
			return dir == _lineDir.Other || (dirCheck == dir);
		}
		private void getMinMax(double d1, double d2, ref double min, ref double max)
		{
			min = Math.Min(d1, d2);
			max = Math.Max(d1, d2);
		}
		/// <summary>
		/// Extents of the first MText in the dimension's block; false when the id is not a
		/// dimension or no MText is found.
		/// </summary>
		private bool getExtentsDimText(ObjectId id, ref Extents2d ext)
		{
			Dimension dim = (m_tr.GetObject(id, OpenMode.ForRead, false, true) as Dimension);
			if (dim == null)
				return false;
			BlockTableRecord blk = m_tr.GetObject(dim.DimBlockId, OpenMode.ForRead, false, true) as BlockTableRecord;
			foreach (ObjectId obj in blk)
			{
				Entity ent = m_tr.GetObject(obj, OpenMode.ForRead, false, true) as Entity;
				string str = ent.Id.ObjectClass.DxfName;
				if (ent is MText)
				{
					Extents3d extt = ent.GeometricExtents;
					ext = new Extents2d(pt3_2(extt.MinPoint), pt3_2(extt.MaxPoint));
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Adds the extents of every MText and line in the dimension's block.
		/// </summary>
		private void getAllExtentsDim(ObjectId id, List<Extents2d> lstExt)
		{
			Dimension dim = (m_tr.GetObject(id, OpenMode.ForRead, false, true) as Dimension);
			if (dim == null)
				return;
			BlockTableRecord blk = m_tr.GetObject(dim.DimBlockId, OpenMode.ForRead, false, true) as BlockTableRecord;
			foreach (ObjectId obj in blk)
			{
				Entity ent = m_tr.GetObject(obj, OpenMode.ForRead, false, true) as Entity;
				if (ent is MText || ent is Line)
				{
					Extents3d extt = ent.GeometricExtents;
					Extents2d exte = new Extents2d(pt3_2(extt.MinPoint), pt3_2(extt.MaxPoint));
					lstExt.Add(exte);
				}
			}
		}
		private void moveDimText(ObjectId id, Vector3d move)
		{
			Dimension dim = (m_tr.GetObject(id, OpenMode.ForWrite, false, true) as Dimension);
			if (dim == null)
				return;
			// DIMTMOVE 1 lets the text move off the dimension line with a leader drawn to it.
			dim.Dimtmove = 1;
			dim.TextPosition += move;
		}

		/// <summary>
		/// For a chain of two or more dimensions, moves the first text to end one Dimtxt before the
		/// second when they overlap, and the last past the second-to-last; e.g. box1 X 40-60, box2
		/// 55-75, Dimtxt 2.5 gives a -7.5 shift. With exactly two, bMinHeight picks which end
		/// moves.
		/// </summary>
		private void scaleCenterDimText(ObjectIdCollection ida, bool bHorz, bool bMinHeight)
		{
			int cnt = ida.Count;
			if (cnt < 2)
				return;
			Extents2d box1 = new Extents2d(), box2 = new Extents2d();
			double distance = m_db.Dimtxt;
			if (cnt != 2 || (cnt == 2 && bMinHeight))
			{
				if (getExtentsDimText(ida[0], ref box1) && getExtentsDimText(ida[1], ref box2) && isInterSectBox(box1, box2))
				{
					Vector3d move1 = new Vector3d(bHorz ? box2.MinPoint.X - distance - box1.MaxPoint.X : 0.0, !bHorz ? box2.MinPoint.Y - distance - box1.MaxPoint.Y : 0.0, 0.0);
					moveDimText(ida[0], move1);
				}
			}
			if (cnt == 2 && !bMinHeight || cnt > 2)
			{
				if (getExtentsDimText(ida[cnt - 1], ref box1) && getExtentsDimText(ida[cnt - 2], ref box2) && isInterSectBox(box1, box2))
				{
					Vector3d move1 = new Vector3d(bHorz ? box2.MaxPoint.X + distance - box1.MinPoint.X : 0.0, !bHorz ? box2.MaxPoint.Y + distance - box1.MinPoint.Y : 0.0, 0.0);
					moveDimText(ida[cnt - 1], move1);
				}
			}
		}

		/// <summary>
		/// Walks one side's dimensions from nearest the outline outward; a dimension colliding with
		/// any other rotated dimension or obstacle moves out by DIM_DIS, following overlapping ones
		/// are pushed to stay DIM_DIS beyond it, and the same index is checked again until it is
		/// clear.
		/// </summary>
		void calcPositionDimVH(List<_dimExtents> lst)
		{
			for (int y = 0; y < lst.Count(); y++)
			{
				_dimExtents tp = lst[y];
				bool flag = false;
				foreach (_dimExtents dir2 in m_lstVH_dimExt)
				{
					if (tp.id != dir2.id && isInterSectDimBox(tp, dir2))
					{
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					foreach (Extents2d dir3 in m_lstVH_ext)
					{
						if (isInterSectDimBox(tp, dir3))
						{
							flag = true;
							break;
						}
					}
				}
				if (flag == true)
				{
					tp.move += ((tp.dir == _moveDir.top || tp.dir == _moveDir.right) ? 1 : -1) * DIM_DIS;
					int p = y;
					for (int index = y + 1; index < lst.Count(); index++)
					{
						_dimExtents dir5 = lst[p];
						_dimExtents dir6 = lst[index];
						if (dir5.isMoveRange(dir6) == true && dir5.moveNext(ref dir6, DIM_DIS) == true)
							p = index;
					}
					y--;
				}
			}
		}

		private void repositionDimVH()
		{
			// Boxes first grow to include each dimension's text.
			foreach (_dimExtents dim1 in m_lstVH_dimExt)
			{
				Extents2d ext2 = new Extents2d();
				if (getExtentsDimText(dim1.id, ref ext2))
					dim1.ext = boxCombine(dim1.ext, ext2);
			}
			List<_dimExtents> ptr_T = m_lstVH_dimExt.Where(it => it.dir == _moveDir.top).ToList();
			// Each side is sorted so the dimension closest to the outline comes first: ascending Y
			// for top, descending for bottom, descending X for left, ascending for right.
			ptr_T.Sort((it1, it2) => { return it1.ext.MaxPoint.Y.CompareTo(it2.ext.MaxPoint.Y); });
			calcPositionDimVH(ptr_T);
			List<_dimExtents> ptr_D = m_lstVH_dimExt.Where(it => it.dir == _moveDir.bottom).ToList();
			ptr_D.Sort((it1, it2) => { return it2.ext.MaxPoint.Y.CompareTo(it1.ext.MaxPoint.Y); });
			calcPositionDimVH(ptr_D);
			List<_dimExtents> ptr_L = m_lstVH_dimExt.Where(it => it.dir == _moveDir.left).ToList();
			ptr_L.Sort((it1, it2) => { return it2.ext.MaxPoint.X.CompareTo(it1.ext.MaxPoint.X); });
			calcPositionDimVH(ptr_L);
			List<_dimExtents> ptr_R = m_lstVH_dimExt.Where(it => it.dir == _moveDir.right).ToList();
			ptr_R.Sort((it1, it2) => { return it1.ext.MaxPoint.X.CompareTo(it2.ext.MaxPoint.X); });
			calcPositionDimVH(ptr_R);
			// Only dimensions that were pushed are opened for write, and their dimension line
			// point moves by the accumulated offset.
			foreach (_dimExtents dim2 in m_lstVH_dimExt)
			{
				if (dim2.move == 0.0)
					continue;
				RotatedDimension dim = (m_tr.GetObject(dim2.id, OpenMode.ForWrite) as RotatedDimension);
				if (dim == null)
					continue;
				dim.DimLinePoint += vt2_3(dim2.getMove());
			}
		}
		/// <summary>
		/// Stacks the leaders of the given center lines beside the first one's chosen end: text
		/// sits twice the arrow size across, each following text steps by its height plus
		/// HOLE_LEADER_MIN_DIST, and each arrow goes to its center line's end; e.g. two texts 5
		/// high start 11 apart.
		/// </summary>
		private void repositionHoleLeader(List<_lineSeg2d> lstHole, Point2d ptS, Point2d ptE, bool insert_to_max_coord, _lineSeg2d T_End)
		{
			//insert_to_max_coord:座標大きい方に挿入
			if (lstHole.Count == 0)
				return;
			// is_vert is true when the first center line is not vertical.
			bool is_vert = lstHole.First().dir != _lineDir.Vert;
			bool natural_order = is_vert ? ptS.Y < ptE.Y : ptS.X < ptE.X;
			// The order is reversed when ptE lies on the end segment of the walk.
			if(T_End.seg.IsOn(ptE))
				natural_order =!natural_order;
			lstHole.Sort((it1, it2) => { return is_vert ? it1.startY().CompareTo(it2.startY()) : it1.startX().CompareTo(it2.startX()); });
			if (!natural_order)
				lstHole.Reverse();
			bool vert_force_minus = !is_vert && insert_to_max_coord || is_vert && !natural_order,
				vert_minus = is_vert && insert_to_max_coord || !is_vert && !natural_order;//垂直合わせの挿入
			double shift_X = (vert_minus ? 1 : -1) * 2 * m_leaderArrowSize, shift_Y = (vert_force_minus ? 1 : -1) * 2 * m_leaderArrowSize;

			double intro_X = lstHole.First().getPoint(insert_to_max_coord).X + shift_X;
			double intro_Y = lstHole.First().getPoint(insert_to_max_coord).Y + shift_Y;
			int sgn = (is_vert && natural_order) || (!is_vert && vert_force_minus) ? 1 : -1;
			for (int i = 0; i < lstHole.Count(); i++)
			{
				_lineSeg2d hole = lstHole[i];
				_holeLeader leader = hole.leader;
				// Center lines without an attached leader are skipped but still occupy their
				// sorted place.
				if (leader.id.IsNull == false)
				{
					Point2d seg_p = hole.getPoint(insert_to_max_coord);
					intro_Y += sgn * (leader.height() / 2);
					Point2d first_pt = new Point2d(intro_X, intro_Y);
					intro_Y += sgn * (leader.height() / 2 + HOLE_LEADER_MIN_DIST);
					MLeader mleader = m_tr.GetObject(leader.id, OpenMode.ForWrite, false, true) as MLeader;
					if (mleader != null)
					{
						m_lstHoleLeaderInRegion.Add(leader);
						mleader.SetTextAttachmentType(TextAttachmentType.AttachmentBottomOfTop, vert_minus ? LeaderDirectionType.LeftLeader : LeaderDirectionType.RightLeader);
						mleader.SetDogleg(0, Vector3d.XAxis.MultiplyBy(vert_minus ? 1 : -1));
						mleader.SetLastVertex(0, pt2_3(first_pt));
						mleader.SetFirstVertex(0, pt2_3(seg_p));
					}
				}
			}
		}
		/// <summary>
		/// Builds the union of every dimension line, text and obstacle box; each placed leader
		/// whose text hits one is moved vertically DIM_DIS beyond the nearer top or bottom edge,
		/// e.g. region Y 0-100 and text 40-50 move by -57.5, and its new box is added so later
		/// leaders avoid it.
		/// </summary>
		private void moveHoleLeaderOutSide()
		{
			if (m_lstVH_dimExt.Count() == 0)
				return;
			List<Extents2d> lstExt = new List<Extents2d>(m_lstVH_ext);
			foreach (_dimExtents ext in m_lstVH_dimExt)
			{
				getAllExtentsDim(ext.id, lstExt);
			}
			Extents2d extRegion = lstExt[0];
			foreach (Extents2d ext in lstExt)
			{
				extRegion = boxCombine(extRegion, ext);
			}
			foreach (_holeLeader holeLeaderID in m_lstHoleLeaderInRegion)
			{
				MLeader mleader = m_tr.GetObject(holeLeaderID.id, OpenMode.ForRead, false, true) as MLeader;
				Extents3d mtext = mleader.MText.GeometricExtents;
				Extents2d extMText = new Extents2d(pt3_2(mtext.MinPoint), pt3_2(mtext.MaxPoint));
				foreach (Extents2d ext in lstExt)
				{
					if (isInterSectBox(ext, extMText))
					{
						double height = 0.0,
							downLength = Math.Abs(extRegion.MinPoint.Y - extMText.MinPoint.Y),
							topLength = Math.Abs(extRegion.MaxPoint.Y - extMText.MaxPoint.Y);
						if (topLength>downLength)
						{
							height = -downLength - DIM_DIS;
						}
						else
						{
							height = topLength + DIM_DIS;
						}
						Vector2d v2 = new Vector2d(0.0, height);
						extMText = new Extents2d(extMText.MinPoint + v2, extMText.MaxPoint + v2);
						mleader.UpgradeOpen();
						Point3d pt3 = mleader.GetLastVertex(0);
						mleader.SetLastVertex(0, pt3 + new Vector3d(0.0, height, 0.0));
						break;
					}
				}
				lstExt.Add(extMText);
				extRegion = boxCombine(extRegion, extMText);
			}
		}
		/// <summary>
		/// Refreshes each placed leader's text extents and side (dogleg X above 0), then shifts
		/// text that overlaps vertical dimension text sideways to a fixed 18-unit gap past that
		/// text, scanning boxes in order so shifts accumulate, and finally applies
		/// moveHoleLeaderOutSide and clears both lists.
		/// </summary>
		private void repositionAllHoleLeader()
		{
			List<KeyValuePair<_holeLeader, bool>> lstLeaderPos = new List<KeyValuePair<_holeLeader, bool>>();
			foreach (_holeLeader leader in m_lstHoleLeaderInRegion)
			{
				_holeLeader lea = leader;
				MLeader pMLeader = m_tr.GetObject(leader.id, OpenMode.ForRead, false, true) as MLeader;
				Extents3d mtext3 = pMLeader.MText.GeometricExtents;
				Extents2d mtext2 = new Extents2d(pt3_2(mtext3.MinPoint), pt3_2(mtext3.MaxPoint));
				lea.ext_mtext = mtext2;
				Vector3d pt3 = pMLeader.GetDogleg(0);
				bool maxPrior = pt3.X > 0.0;
				lstLeaderPos.Add(new KeyValuePair<_holeLeader, bool>(lea, maxPrior));
			}
			List<Extents2d> lstDimText = new List<Extents2d>();
			foreach (ObjectId ids in m_lstVertDim)
			{
				Extents2d dimText = new Extents2d();
				if (getExtentsDimText(ids, ref dimText))
					lstDimText.Add(dimText);
			}
			lstDimText.Sort((x, y) =>
			{ return x.MinPoint.X.CompareTo(y.MinPoint.X); });
			List<Extents2d> lstDimText2 = lstDimText.ToList();
			// Right-going leaders scan boxes by ascending maximum X; left-going ones use the copy
			// sorted by descending minimum X.
			lstDimText.Sort((x, y) =>
			{ return x.MaxPoint.X.CompareTo(y.MaxPoint.X); });
			lstDimText2.Sort((x, y) => { return y.MinPoint.X.CompareTo(x.MinPoint.X); });
			foreach (KeyValuePair<_holeLeader, bool> pr in lstLeaderPos)
			{
				_holeLeader lid = pr.Key;
				Vector2d vMove = new Vector2d(0.0, 0.0);
				if (pr.Value)
				{
					foreach (Extents2d ext in lstDimText)
					{
						if (isInterSectBox(lid.ext_mtext, ext, vMove))
						{
							vMove = new Vector2d(ext.MaxPoint.X + 18.0 - lid.ext_mtext.MinPoint.X, 0.0);
						}
					}
				}
				else
				{
					foreach (Extents2d ext in lstDimText2)
					{
						if (isInterSectBox(lid.ext_mtext, ext, vMove))
						{
							vMove = new Vector2d(ext.MinPoint.X - 18.0 - lid.ext_mtext.MaxPoint.X, 0.0);
						}
					}
				}
				if (vMove.X != 0.0)
				{
					MLeader pMLeader = m_tr.GetObject(lid.id, OpenMode.ForWrite, false, true) as MLeader;
					Point3d pt3 = pMLeader.GetLastVertex(0);
					pMLeader.SetLastVertex(0, pt3 + new Vector3d(vMove.X, 0.0, 0.0));
				}
			}
			moveHoleLeaderOutSide();
			m_lstHoleLeaderInRegion.Clear();
			m_lstVertDim.Clear();
		}
		/// <summary>
		/// Recursive walk along the outline: from the two ends of the current cross segment it
		/// finds the next pair of parallel edges leaving both ends the same way, dimensions them
		/// and the center lines between them, then continues from their far ends until the end
		/// segment T_End is reached or no matching pair exists.
		/// </summary>
		private void findNextSeg(_lineSeg2d T_End, Extents2d ext, List<_PointOnLine> lstPts, List<_lineSeg2d> lstSegs, Point2d ptS, Point2d ptE, _dimDir forceDir, ref _lineDir nextDir)
		{
			if (T_End.seg.IsOn(ptS) || T_End.seg.IsOn(ptE))
			{
				return;
			}
			_lineDir curDir = nextDir;
			int nIdx1 = lstSegs.FindIndex(s => !s.isCenter && dirSel(s.dir, curDir) && (s.seg.StartPoint.IsEqualTo(ptS, SYS_TOL) || s.seg.EndPoint.IsEqualTo(ptS, SYS_TOL))),
				nIdx2 = lstSegs.FindIndex(s => !s.isCenter && dirSel(s.dir, curDir) && (s.seg.StartPoint.IsEqualTo(ptE, SYS_TOL) || s.seg.EndPoint.IsEqualTo(ptE, SYS_TOL)));
			if (nIdx1 < 0 || nIdx2 < 0 || lstSegs[nIdx1].dir != lstSegs[nIdx2].dir)
			{
				return;
			}
			bool bS1 = lstSegs[nIdx1].seg.StartPoint.IsEqualTo(ptS, SYS_TOL),
				bS2 = lstSegs[nIdx2].seg.StartPoint.IsEqualTo(ptE, SYS_TOL);
			// Both edges must start at the points or both end there, so they leave in the same
			// direction.
			if (bS1 != bS2)
			{
				return;
			}
			nextDir = lstSegs[nIdx1].dir != _lineDir.Other ? (lstSegs[nIdx1].dir == _lineDir.Horz ? _lineDir.Vert : _lineDir.Horz) : _lineDir.Other;
			// The edge pair's box becomes an obstacle for later dimension pushing.
			m_lstVH_ext.Add(getExtent2d(lstSegs[nIdx1], lstSegs[nIdx2]));
			if (lstSegs[nIdx1].dir == _lineDir.Other)
			{//45
				insertDiagolDims2Dwg(lstSegs[nIdx1], lstSegs[nIdx2], lstSegs);
				findNextSeg(T_End, ext, lstPts, lstSegs, lstSegs[nIdx1].getPoint(bS1), lstSegs[nIdx2].getPoint(bS2), forceDir, ref nextDir);
				return;
			}
			bool isHor = lstSegs[nIdx1].dir == _lineDir.Horz;
			List<_lineSeg2d> lstCenterLine = new List<_lineSeg2d>();
			// Center lines crossing the band and step edges spanning it, ordered along the edges
			// and grouped by hole diameter.
			lstCenterLine = lstSegs.FindAll(s => (s.isCenter == true && intersectCenterLine(lstSegs[nIdx1], lstSegs[nIdx2], s)) || (s.isCenter == false && isStepSeg(lstSegs[nIdx1], lstSegs[nIdx2], s)));
			lstCenterLine.Sort((it1, it2) => { return isHor ? it1.startX().CompareTo(it2.startX()) : it1.startY().CompareTo(it2.startY()); });
			Dictionary<double, List<_lineSeg2d>> dicHoles = lstCenterLine.Select(p => p).GroupBy(p => p.hole_diameter, p => p).ToDictionary(p => p.Key, p => p.ToList());
			// The scale is the number of diameter groups plus one, so the overall dimension sits
			// outside the center chains, which use offsets 1 upward.
			bool bNeedSure = insertDimBound(lstPts, lstSegs, new List<Point2d>() { ptS, ptE, lstSegs[nIdx1].getPoint(bS1), lstSegs[nIdx2].getPoint(bS2) }, forceDir, isHor, dicHoles.Count() + 1);
			Point2d insPt = new Point2d(0, 0);
			if (lstCenterLine.Count() > 0)
				insertDim_Center2T(lstPts, lstCenterLine.First(), lstCenterLine.Last(), lstSegs[nIdx1], lstSegs[nIdx2],  lstCenterLine.Count() == 1, bNeedSure, ref insPt);
			int thr = 1;
			foreach (KeyValuePair<double, List<_lineSeg2d>> kv in dicHoles.OrderBy(x => x.Key))
			{
				List<_lineSeg2d> segs = kv.Value;
				int n = segs.Count;
				if (n >= 1)
				{
					ObjectIdCollection retVal = new ObjectIdCollection();
					for (int i = 0; i < n - 1; i++)
					{
						_lineSeg2d ls1 = segs[i], ls2 = segs[i + 1];
						double minT = 0, maxT = 0;
						if (ls1.dir == _lineDir.Horz)
							getMinMax(lstSegs[nIdx1].startX(), lstSegs[nIdx2].startX(), ref minT, ref maxT);
						else
							getMinMax(lstSegs[nIdx1].startY(), lstSegs[nIdx2].startY(), ref minT, ref maxT);
							retVal.Add(insertDim_Center2Center(ls1, ls2, minT, maxT, bNeedSure, thr));
					}
					_lineSeg2d first = segs[0], last = segs[n - 1];
					// bFirst is true when the first center line lies at or beyond the reference
					// point, so the reference dimension goes at the chain's start.
					bool bFirst = isHor && first.startX() >= insPt.X ||
								  !isHor && first.startY() >= insPt.Y;
					ObjectId ret = insertDim_Center2T(bFirst ? first : last, insPt, bNeedSure, thr);
					if (!ret.IsNull)
					{
						if (bFirst)
							retVal.Insert(0, ret);
						else
							retVal.Add(ret);
					}
					if (retVal.Count > 0)
					{
						// Each non-empty chain moves the next diameter group one DIM_DIS step
						// further out.
						m_lstDimCenterNeed2Scale.Add(Tuple.Create(retVal, isHor, bFirst));
						thr++;
					}
				}
			}
			// ptE here is the far end of the first edge, giving the direction of travel along it.
			repositionHoleLeader(lstCenterLine, ptS, lstSegs[nIdx1].seg.StartPoint.IsEqualTo(ptS, SYS_TOL) ? lstSegs[nIdx1].seg.EndPoint : lstSegs[nIdx1].seg.StartPoint, !bNeedSure, T_End);
			findNextSeg(T_End, ext, lstPts, lstSegs, lstSegs[nIdx1].getPoint(bS1), lstSegs[nIdx2].getPoint(bS2), forceDir, ref nextDir);
		}
		/// <summary>
		/// Processes one region: finds exactly two end segments of width T_SIZE, builds the vertex
		/// list from non-center segments, removes the two ends and walks from the first toward the
		/// second; returns whether any dimension was added.
		/// </summary>
		bool insertDims2Dwg(List<_lineSeg2d> lstSegs, _areaDir aDir)
		{
			m_nDimInsert = 0;
			bool rightDir = false; bool bol = false;
			List<_lineSeg2d> segLines = lstSegs.FindAll(s => !s.isCenter && s.seg.Length <= T_SIZE + DIS_TOL);
			// Preferred end candidates have perpendicular edges at both ends leaving on the same
			// side, like the closed end of a strip; with fewer than two, all short segments are
			// used.
			List<_lineSeg2d> lstShape = segLines.Where(s => { return findPerPenSegs(lstSegs, s, true, ref rightDir) && findPerPenSegs(lstSegs, s, false, ref bol) && rightDir == bol; }).ToList();
			if (lstShape.Count < 2)
				lstShape = segLines;
			lstShape.Sort((it1, it2) => { return it1.seg.Length.CompareTo(it2.seg.Length); });
			if (lstShape.Count > 0)
				lstShape = lstShape.Where(it => equal_Dis(it.seg.Length, lstShape[0].seg.Length) && it.seg.Length <= T_SIZE + DIS_TOL && it.seg.Length >= T_SIZE - DIS_TOL).ToList();
			if (lstShape.Count() != 2)
				return false;
			List<double> lstX = new List<double>();
			List<double> lstY = new List<double>();
			List<_PointOnLine> lstPtsRet = new List<_PointOnLine>();
			foreach (_lineSeg2d seg in lstSegs)
			{
				if (seg.isCenter)
					continue;
				addPointOnLine(lstPtsRet, seg);
				if (seg.dir == _lineDir.Horz)
				{
					lstY.Add(seg.seg.StartPoint.Y);
					if (!seg.isCenter)
						add2Item<double>(lstX, seg.seg.StartPoint.X, seg.seg.EndPoint.X);
				}
				else if (seg.dir == _lineDir.Vert)
				{
					lstX.Add(seg.seg.StartPoint.X);
					if (!seg.isCenter)
						add2Item<double>(lstY, seg.seg.StartPoint.Y, seg.seg.EndPoint.Y);
				}
			}
			lstX.Sort();
			lstX = lstX.Distinct().ToList();
			lstY.Sort();
			lstY = lstY.Distinct().ToList();
			_lineSeg2d seg1 = lstShape.ElementAt(0), seg2 = lstShape.ElementAt(1);
			lstSegs.Remove(seg1);
			lstSegs.Remove(seg2);
			_lineDir curDir = (seg1.dir) == _lineDir.Horz ? _lineDir.Vert : _lineDir.Horz;
			// The region's position from fullAreaZu forces dimensions to the outer side: right or
			// top gives forceMax, left or bottom forceMin.
			_dimDir forceDir = ((aDir & (_areaDir.right | _areaDir.top)) > 0) ? _dimDir.forceMax : (((aDir & (_areaDir.left | _areaDir.bottom)) > 0)) ? _dimDir.forceMin : _dimDir.none;
			findNextSeg(seg2, new Extents2d(new Point2d(lstX[0], lstY[0]), new Point2d(lstX.Last(), lstY.Last())), lstPtsRet, lstSegs, seg1.getPoint(false), seg1.getPoint(true), forceDir, ref curDir);
			return m_nDimInsert > 0;
		}
		/// <summary>
		/// Reads layer names, hole line type and dimension distance through IniFile with the
		/// current values as the third argument; an unparsable distance falls back to 15.
		/// </summary>
		void dim_getIni()
		{
			IniFile objIni = new IniFile();
			LAYER_CHECK = objIni.GetValue(SECT_LAYER, KEY_LAYER_LINE, LAYER_CHECK);
			LAYER_DIM = objIni.GetValue(SECT_LAYER, KEY_LAYER_DIM, LAYER_DIM);
			LINETYPE_HOLE = objIni.GetValue(SECT_LINETYPE, KEY_LINETYPE_HOLE, LINETYPE_HOLE);
			try
			{
				DIM_DIS = Convert.ToDouble(objIni.GetValue(SECT_SIZE, KEY_SIZE_DIM, ""));
			}
			catch
			{
				DIM_DIS = 15;
			}
		}
		/// <summary>
		/// Keeps the leading numeric part: digits, one dot and a minus only at the start, stopping
		/// at the first other character; e.g. "12.5x3" gives 12.5, and text with no leading number
		/// gives 0.
		/// </summary>
		double string2Double(string str)
		{
			if (str.Length == 0)
				return 0;
			string strComb = "";
			bool haveDot = false;
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '-' && i > 0)
					break;
				else if (str[i] == '.')
				{
					if (haveDot)
						break;
					haveDot = true;
				}
				else if (str[i] < '0' || str[i] > '9')
					break;
				strComb += str[i].ToString();
			}
			try
			{
				return Convert.ToDouble(strComb);
			}
			catch
			{
				return 0;
			}
		}
		/// <summary>
		/// Accepts only files whose name ends in SECTION or FRONT (any case) and whose folder name
		/// contains x after its first character; SECTION parses the text after that x, FRONT the
		/// text from the start, e.g. folder 20x3 gives 3 or 20.
		/// </summary>
		private bool dim_TSize(string fullPath)
		{
			string fileName = System.IO.Path.GetFileNameWithoutExtension(fullPath).ToUpper();
			bool section = fileName.EndsWith("SECTION");
			bool front = fileName.EndsWith("FRONT");
			if (!section && !front)
				return false;
			//this file is section or front.
			string dirName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(fullPath));
			int xpos = dirName.IndexOf("x");
			if (xpos > 0)
			{
				if (section)
				{
					string strSection = dirName.Substring(xpos + 1);
					T_SIZE = string2Double(strSection);
				}
				else
				{
					T_SIZE = string2Double(dirName);
				}
				return T_SIZE > 0;
			}
			return false;
		}
		/// <summary>
		/// Dimensions the active drawing in four transactions: insertion, chain text spreading,
		/// pushing colliding dimensions outward, and hole leader moves, each reading what the
		/// earlier one committed.
		/// </summary>
		[CommandMethod("Ixvidex_CP_DIM", "DENKI_CP3D_DIM", "DENKI_CP3D_DIM", CommandFlags.Modal)]
		public void CU_DIM()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor edt = doc.Editor;
			m_lstDimCenterNeed2Scale.Clear();
			m_lstVH_ext.Clear();
			m_lstVH_dimExt.Clear();
			// Drawings whose name and folder give no positive width are left untouched.
			if (!dim_TSize(doc.Name))
				return;
			dim_getIni();
			// Scaling follows dim_getIni, which reloads the unscaled distance, so repeated runs do
			// not compound the scale.
			scaleDimDist(db);
			m_bCreatedDimLayer = createLayer(db, LAYER_DIM, 4);
			ObjectIdCollection idsSegs = getAllLines(db);
			Tuple<List<List<_lineSeg2d>>, Dictionary<int, _areaDir>> _lst = linesRegions(db, idsSegs);
			// First merges overlapping straight segments, then joins center line pieces lying on
			// one axis.
			List<List<_lineSeg2d>> _lst1 = _lst.Item1.Select(lstLines => jointLines(lstLines,isOtherSeg ,overlapSegs)).Select(lstLines => jointLines(lstLines, isNotCenterSeg, overlapCenterSegs)).ToList();
			int counter = 0;
			using (Transaction tr = db.TransactionManager.StartTransaction())
			 {
				BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
				BlockTableRecord blkTblRec = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
				m_tr = tr;
				m_db = db;
				m_blkTblRec = blkTblRec;
				List<_hiddenCircleArc> lstCir = getAllHiddenCirArc();
				List<LineSegment2d> lstLine = getAllHiddenLines();
				for (int lstC = 0; lstC < _lst1.Count; lstC++)
				{
					// Drops center lines passing through a hidden arc or circle center or crossing
					// a hidden line; regions without a position from fullAreaZu are treated as
					// other.
					List<_lineSeg2d> lstLines = _lst1[lstC].Where(seg => !seg.isCenter || (lstCir.FindIndex(cir => seg.seg.IsOn(cir.center, SYS_TOL)) < 0 && lstLine.FindIndex(l => intersectSegs(seg.seg, l)) < 0&&seg.isCenter)).ToList();
					if (insertDims2Dwg(lstLines, (_lst.Item2.ContainsKey(lstC) ? _lst.Item2[lstC] : _areaDir.other)))
						counter++;
				}
				tr.Commit();
			}
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				m_tr = tr;
				m_db = db;
				foreach (Tuple<ObjectIdCollection, bool, bool> id in m_lstDimCenterNeed2Scale)
				{
					scaleCenterDimText(id.Item1, id.Item2, id.Item3);
				}
				tr.Commit();
			}
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				m_tr = tr;
				repositionDimVH();
				tr.Commit();
			}
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				m_tr = tr;
				repositionAllHoleLeader();
				tr.Commit();
			}
			// Reports how many regions received dimensions, or a message when none did.
			edt.WriteMessage(counter == 0 ? "\n寸法を記入する銅帯がありません。" : "\n" + counter.ToString() + "件の銅帯に寸法を記入しました。");
		}
		/// <summary>
		/// Yields each line trimmed, lazily; the reader closes when enumeration ends.
		/// </summary>
		static IEnumerable<string> each_lines(string path, Encoding enc)
		{
			using (var sr = new System.IO.StreamReader(path, enc))
				while (!sr.EndOfStream) yield return sr.ReadLine().Trim();
		}
		/// <summary>
		/// Returns the index of the smallest listed size at least as wide as the bitmap, e.g. width
		/// 300 gives 3; -1 for a null bitmap or a width above 2560.
		/// </summary>
		int thumbsize2Index(System.Drawing.Bitmap bm)
		{
			if (bm == null)
				return -1;
			Tuple<int, int>[] lstP = new Tuple<int, int>[]{
				Tuple.Create<int, int> (0, 64),
				Tuple.Create<int, int> (1, 128),
				Tuple.Create<int, int> (2, 256),
				Tuple.Create<int, int> (3, 512),
				Tuple.Create<int, int> (4, 1024),
				Tuple.Create<int, int> (5, 1440),
				Tuple.Create<int, int> (6, 1600),
				Tuple.Create<int, int> (7, 1920),
				Tuple.Create<int, int> (8, 2560)
			};
			int sz = bm.Width;
			for (int i = 0; i < lstP.Length; i++)
				if (lstP[i].Item2 >= sz)
					return lstP[i].Item1;
			return -1;
		}
		/// <summary>
		/// Same pipeline as CU_DIM for a given database, without the file-name and settings steps;
		/// when bSave is set the drawing is saved over its own file in its original version, with
		/// THUMBSIZE set from the existing thumbnail width.
		/// </summary>
		int CU_DIM_BATCH(Database db, bool bSave = false)
		{
			m_lstDimCenterNeed2Scale.Clear();
			m_lstVH_ext.Clear();
			m_lstVH_dimExt.Clear();
			m_bCreatedDimLayer = createLayer(db, LAYER_DIM, 4);
			ObjectIdCollection idsSegs = getAllLines(db);
			Tuple<List<List<_lineSeg2d>>, Dictionary<int, _areaDir>> _lst = linesRegions(db, idsSegs);
			List<List<_lineSeg2d>> _lst1 = _lst.Item1.Select(lstLines => jointLines(lstLines, isOtherSeg, overlapSegs)).Select(lstLines => jointLines(lstLines, isNotCenterSeg, overlapCenterSegs)).ToList();
			int counter = 0;
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
				BlockTableRecord blkTblRec = tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
				m_tr = tr;
				m_db = db;
				m_blkTblRec = blkTblRec;
				List<_hiddenCircleArc> lstCir = getAllHiddenCirArc();
				List<LineSegment2d> lstLine = getAllHiddenLines();
				for (int lstC = 0; lstC < _lst1.Count; lstC++)
				{
					List<_lineSeg2d> lstLines = _lst1[lstC].Where(seg => !seg.isCenter || (lstCir.FindIndex(cir => seg.seg.IsOn(cir.center, SYS_TOL)) < 0 && lstLine.FindIndex(l => intersectSegs(seg.seg, l)) < 0 && seg.isCenter)).ToList();
					if (insertDims2Dwg(lstLines, (_lst.Item2.ContainsKey(lstC) ? _lst.Item2[lstC] : _areaDir.other)))
						counter++;
				}
				tr.Commit();
				m_tr = null;
				m_db = null;
				m_blkTblRec = null;
			}
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				m_tr = tr;
				m_db = db;
				foreach (Tuple<ObjectIdCollection, bool, bool> id in m_lstDimCenterNeed2Scale)
				{
					scaleCenterDimText(id.Item1, id.Item2, id.Item3);
				}
				tr.Commit();
			}
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				m_tr = tr;
				repositionDimVH();
				tr.Commit();
			}
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				m_tr = tr;
				repositionAllHoleLeader();
				tr.Commit();
			}
			if (bSave)
			{
				int thumbIndex = thumbsize2Index(db.ThumbnailBitmap);
				if (thumbIndex >= 0)
					Bricscad.ApplicationServices.Application.SetSystemVariable("THUMBSIZE", thumbIndex);
				db.SaveAs(db.Filename, db.OriginalFileVersion, true);
			}
			return counter;
		}
		/// <summary>
		/// Finds the first open document whose Name equals the path.
		/// </summary>
		bool FindDocument(string strDwg, ref Document docGet)
		{
			bool bComplete = false;
			foreach (Document docCurrent in Application.DocumentManager)
			{
				if (strDwg.CompareTo(docCurrent.Name) == 0)
				{
					docGet = docCurrent;
					bComplete = true;
					break;
				}
			}
			return bComplete;
		}
		/// <summary>
		/// Each call scales the current value again, so it must run once per loaded distance.
		/// </summary>
		void scaleDimDist(Database db)
		{
			DIM_DIS = (DIM_DIS + db.Dimtxt) * db.Dimscale;
		}
		/// <summary>
		/// The flag makes a batch scale once, using the first processed drawing's Dimtxt and
		/// Dimscale.
		/// </summary>
		void scaleDimDist(Database db, ref bool bScaled)
		{
			if (bScaled)
				return;
			bScaled = true;
			scaleDimDist(db);
		}
		/// <summary>
		/// Missing files and names dim_TSize rejects count 0; an already open document is locked
		/// and processed without saving, any other file is read into a side database, processed and
		/// saved.
		/// </summary>
		int CU_DIM_BATCH(string dwgFileName, ref bool bScaled)
		{
			if (!System.IO.File.Exists(dwgFileName) || !dim_TSize(dwgFileName))
				return 0;
			Document fDoc = null;
			if (FindDocument(dwgFileName, ref fDoc))
			{
				scaleDimDist(fDoc.Database, ref bScaled);
				using (fDoc.LockDocument())
					return CU_DIM_BATCH(fDoc.Database);
			}
			using (Database db = new Database(false, true))
			{
				db.ReadDwgFile(dwgFileName, FileOpenMode.OpenForReadAndAllShare, true, "", true);
				db.CloseInput(true);
				scaleDimDist(db, ref bScaled);
				return CU_DIM_BATCH(db
					, true);
			}
		}
		/// <summary>
		/// Prompts for a text file listing one drawing path per line, processes each and sums the
		/// regions dimensioned; the THUMBSIZE value read at the start is restored at the end.
		/// </summary>
		[CommandMethod("Ixvidex_CP_DIM", "DENKI_CP3D_DIM_BATCH", "DENKI_CP3D_DIM_BATCH", CommandFlags.Modal | CommandFlags.NoHistory)]
		public void CU_DIM_BATCH()
		{
			Bricscad.EditorInput.Editor edt = Bricscad.ApplicationServices.
				Application.DocumentManager.MdiActiveDocument.Editor;
			string sFile = "";
			PromptResult pr = edt.GetString("\n入力ファイル名");
			if (pr.Status != PromptStatus.OK)
				return;
			sFile = pr.StringResult;
			int thumbIndex = Convert.ToInt32(Bricscad.ApplicationServices.Application.GetSystemVariable("THUMBSIZE"));
			dim_getIni();
			IEnumerable<string> strFiles = System.IO.File.Exists(sFile) ? each_lines(sFile,System.Text.Encoding.Default) : new List<string>();
			int counter = 0;
			bool bHasAlreadyScaled = false;
			foreach (string strFile in strFiles)
				counter += CU_DIM_BATCH(strFile, ref bHasAlreadyScaled);
			edt.WriteMessage(counter == 0 ? "\n寸法を記入する銅帯がありません。" : "\n" + counter.ToString() + "件の銅帯に寸法を記入しました。");
			Bricscad.ApplicationServices.Application.SetSystemVariable("THUMBSIZE", thumbIndex);
		}
	}
}
