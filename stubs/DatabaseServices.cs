// Stand-in for the CAD host's .NET database API (namespace Teigha.DatabaseServices): an in-memory
// drawing with only the members that CP_DIM calls. A transaction hands out the live objects; what
// was added in a transaction that ends without Commit is taken out again. Drawings are read and
// saved in the stand-in's plain text drawing file (DrawingFile.cs, described in the README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
	public enum OpenMode { ForRead, ForWrite }
	public enum FileOpenMode { OpenForReadAndAllShare }
	/// <summary>The stand-in's drawing file has one version only.</summary>
	public enum DwgVersion { Current }
	public enum DxfCode { Start = 0, LayerName = 8 }

	public struct TypedValue
	{
		public TypedValue(int typeCode, object value)
		{
			TypeCode = (short)typeCode;
			Value = value;
		}
		public short TypeCode { get; }
		public object Value { get; }
	}

	public class ResultBuffer
	{
		private readonly TypedValue[] values;
		internal ResultBuffer(TypedValue[] values)
		{
			this.values = values;
		}
		public TypedValue[] AsArray() => values;
	}

	/// <summary>Names a database object by holding it; two ids are equal when they hold the same object.</summary>
	public struct ObjectId
	{
		internal ObjectId(DBObject target)
		{
			Target = target;
		}
		internal DBObject Target { get; }
		public static ObjectId Null => default;
		public bool IsNull => Target == null;
		public RXClass ObjectClass => new RXClass(Target.DxfName);
		public DBObject GetObject(OpenMode mode) => Target?.Open(mode);
		public static bool operator ==(ObjectId a, ObjectId b) => a.Target == b.Target;
		public static bool operator !=(ObjectId a, ObjectId b) => a.Target != b.Target;
		public override bool Equals(object obj) => obj is ObjectId id && id == this;
		public override int GetHashCode() => Target?.GetHashCode() ?? 0;
	}

	public class ObjectIdCollection : List<ObjectId>
	{
		public ObjectIdCollection()
		{
		}
		public ObjectIdCollection(ObjectId[] ids) : base(ids)
		{
		}
	}

	public class DBObjectCollection : List<DBObject>
	{
	}

	public abstract class DBObject : IDisposable
	{
		internal Database Database;
		/// <summary>The list that holds the object in its database, so an uncommitted add can be undone.</summary>
		internal IList Owner;
		internal virtual string DxfName => GetType().Name.ToUpperInvariant();
		public ObjectId ObjectId { get; internal set; }
		public ObjectId Id => ObjectId;
		public bool IsWriteEnabled { get; private set; }
		internal DBObject Open(OpenMode mode)
		{
			if (mode == OpenMode.ForWrite)
				CheckLock();
			IsWriteEnabled = mode == OpenMode.ForWrite;
			return this;
		}
		public void UpgradeOpen()
		{
			CheckLock();
			IsWriteEnabled = true;
		}
		/// <summary>As in the host, an object of a document's drawing is written only while the document is locked.</summary>
		private void CheckLock()
		{
			if (!ObjectId.IsNull && Database != null && Database.InDocument && Database.Locks == 0)
				throw new InvalidOperationException("eLockViolation: the document holding this " + DxfName + " is not locked");
		}
		/// <summary>The host frees the object's own memory here; the stand-in holds none.</summary>
		public void Dispose()
		{
		}
		/// <summary>A copy that is in no database.</summary>
		public object Clone()
		{
			DBObject copy = (DBObject)MemberwiseClone();
			copy.ObjectId = ObjectId.Null;
			copy.Owner = null;
			return copy;
		}
	}

	public abstract class Entity : DBObject
	{
		internal List<(string app, string value)> XData = new List<(string, string)>();
		public string Layer { get; set; } = "0";
		public string Linetype { get; set; } = "ByLayer";
		public ObjectId LayerId => Database?.Layers.Find(Layer)?.ObjectId ?? ObjectId.Null;
		public virtual Extents3d GeometricExtents => throw new NotSupportedException("The stand-in keeps no extents for " + DxfName);
		/// <summary>The application's name (1001) and then its values (1000); null when it has none.</summary>
		public ResultBuffer GetXDataForApplication(string applicationName)
		{
			List<TypedValue> values = XData.Where(x => x.app == applicationName).Select(x => new TypedValue(1000, x.value)).ToList();
			return values.Count == 0 ? null : new ResultBuffer(values.Prepend(new TypedValue(1001, applicationName)).ToArray());
		}
		internal static Extents3d Box(IEnumerable<Point2d> pts) => new Extents3d(
			new Point3d(pts.Min(p => p.X), pts.Min(p => p.Y), 0), new Point3d(pts.Max(p => p.X), pts.Max(p => p.Y), 0));
		internal static Point2d P2(Point3d pt) => new Point2d(pt.X, pt.Y);
		internal static Point3d P3(Point2d pt) => new Point3d(pt.X, pt.Y, 0);
	}

	public class Line : Entity
	{
		public Line(Point3d start, Point3d end)
		{
			StartPoint = start;
			EndPoint = end;
		}
		public Point3d StartPoint { get; set; }
		public Point3d EndPoint { get; set; }
		public double Length => P2(StartPoint).GetDistanceTo(P2(EndPoint));
		public double Angle => (P2(EndPoint) - P2(StartPoint)).Angle;
		public override Extents3d GeometricExtents => Box(new[] { P2(StartPoint), P2(EndPoint) });
	}

	/// <summary>Runs counterclockwise from StartAngle to EndAngle (radians).</summary>
	public class Arc : Entity
	{
		public Arc(Point3d center, double radius, double startAngle, double endAngle)
		{
			Center = center;
			Radius = radius;
			StartAngle = startAngle;
			EndAngle = endAngle;
		}
		public Point3d Center { get; }
		internal double Radius { get; }
		internal double StartAngle { get; }
		internal double EndAngle { get; }
		public double TotalAngle
		{
			get
			{
				double a = (EndAngle - StartAngle) % (2 * Math.PI);
				return a <= 0 ? a + 2 * Math.PI : a;
			}
		}
		public double Length => Radius * TotalAngle;
		public Point3d StartPoint => P3(P2(Center) + new Vector2d(Radius, 0).RotateBy(StartAngle));
		public Point3d EndPoint => P3(P2(Center) + new Vector2d(Radius, 0).RotateBy(EndAngle));
	}

	public class Circle : Entity
	{
		public Circle(Point3d center, double radius)
		{
			Center = center;
			Radius = radius;
		}
		public Point3d Center { get; }
		internal double Radius { get; }
	}

	/// <summary>A lightweight polyline: vertices with the bulge (tan of a quarter of the included angle) of the segment that follows.</summary>
	public class Polyline : Entity
	{
		internal List<(Point2d pt, double bulge)> Vertices = new List<(Point2d, double)>();
		internal bool Closed;
		internal override string DxfName => "LWPOLYLINE";
		/// <summary>Adds a Line for each straight segment and an Arc for each bulged one, on the polyline's layer and line type.</summary>
		public void Explode(DBObjectCollection entitySet)
		{
			int count = Closed ? Vertices.Count : Vertices.Count - 1;
			for (int i = 0; i < count; i++)
			{
				(Point2d p1, double b) = Vertices[i];
				Point2d p2 = Vertices[(i + 1) % Vertices.Count].pt;
				Entity ent;
				if (b == 0)
					ent = new Line(P3(p1), P3(p2));
				else
				{
					Vector2d chord = p2 - p1;
					Point2d center = p1 + chord / 2 + new Vector2d(-chord.Y, chord.X) * ((1 - b * b) / (4 * b));
					double a1 = (p1 - center).Angle, a2 = (p2 - center).Angle;
					ent = new Arc(P3(center), p1.GetDistanceTo(center), b > 0 ? a1 : a2, b > 0 ? a2 : a1);
				}
				ent.Layer = Layer;
				ent.Linetype = Linetype;
				ent.Database = Database;
				entitySet.Add(ent);
			}
		}
	}

	public class MText : Entity
	{
		private readonly Extents3d box;
		internal MText(Extents3d box)
		{
			this.box = box;
		}
		public override Extents3d GeometricExtents => box;
	}

	public enum TextAttachmentType { AttachmentBottomOfTop }
	public enum LeaderDirectionType { LeftLeader, RightLeader }

	/// <summary>
	/// A hole label: one leader line from the arrow tip to the landing, a dogleg from there, and the
	/// text past the dogleg's end on the dogleg's side, its bottom on the landing. A text box is one
	/// text height a character wide.
	/// </summary>
	public class MLeader : Entity
	{
		internal Point3d Tip, Landing;
		internal Vector3d Dogleg;
		internal double TextHeight;
		internal string Text = "";
		internal override string DxfName => "MULTILEADER";
		public double ArrowSize { get; set; }
		public Point3d GetFirstVertex(int leaderLineIndex) => Tip;
		public void SetFirstVertex(int leaderLineIndex, Point3d point) => Tip = point;
		public Point3d GetLastVertex(int leaderLineIndex) => Landing;
		public void SetLastVertex(int leaderLineIndex, Point3d point) => Landing = point;
		public Vector3d GetDogleg(int leaderIndex) => Dogleg;
		/// <summary>Turns the dogleg to the direction given, keeping its length.</summary>
		public void SetDogleg(int leaderIndex, Vector3d direction) => Dogleg = direction.MultiplyBy(Dogleg.Length / direction.Length);
		/// <summary>The text always sits with its bottom on the landing, the one attachment CP_DIM sets.</summary>
		public void SetTextAttachmentType(TextAttachmentType type, LeaderDirectionType direction)
		{
		}
		public MText MText
		{
			get
			{
				double end = Landing.X + Dogleg.X, width = Text.Length * TextHeight;
				double minX = Dogleg.X < 0 ? end - width : end;
				return new MText(Box(new[] { new Point2d(minX, Landing.Y), new Point2d(minX + width, Landing.Y + TextHeight) }));
			}
		}
	}

	/// <summary>
	/// A dimension's block is made anew from its points whenever it is asked for: an MText with the
	/// measured value, centred on the text position (by default the middle of the dimension line),
	/// and the Lines of the dimension and extension lines.
	/// </summary>
	public abstract class Dimension : Entity
	{
		private Vector2d textOffset;
		private double textHeight = 2.5;
		internal override string DxfName => "DIMENSION";
		public int Dimtmove { get; set; }
		/// <summary>Kept as an offset from the default place, so the text moves with the dimension line.</summary>
		public Point3d TextPosition
		{
			get => P3(DefaultTextPosition + textOffset);
			set => textOffset = P2(value) - DefaultTextPosition;
		}
		public void SetDatabaseDefaults(Database db)
		{
			Database = db;
			textHeight = db.Dimtxt * db.Dimscale;
		}
		internal abstract string Measurement { get; }
		internal abstract Point2d DefaultTextPosition { get; }
		internal abstract double TextAngle { get; }
		internal abstract (Point2d, Point2d)[] Lines { get; }
		private IEnumerable<Entity> Parts()
		{
			Point2d c = P2(TextPosition);
			double w = Measurement.Length * textHeight / 2, h = textHeight / 2, cos = Math.Abs(Math.Cos(TextAngle)), sin = Math.Abs(Math.Sin(TextAngle));
			Vector2d half = new Vector2d(cos * w + sin * h, sin * w + cos * h);
			yield return new MText(Box(new[] { c - half, c + half }));
			foreach ((Point2d p1, Point2d p2) in Lines)
				yield return new Line(P3(p1), P3(p2));
		}
		public ObjectId DimBlockId
		{
			get
			{
				BlockTableRecord block = new BlockTableRecord();
				foreach (Entity part in Parts())
					block.AppendEntity(part);
				return new ObjectId(block);
			}
		}
		public override Extents3d GeometricExtents => Box(Parts().SelectMany(e => new[] { P2(e.GeometricExtents.MinPoint), P2(e.GeometricExtents.MaxPoint) }));
		internal static string Format(double value) => Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
		/// <summary>The dimension line q1 to q2 and the extension lines from x1 and x2 to it.</summary>
		internal static (Point2d, Point2d)[] LinearLines(Point3d x1, Point3d x2, Point2d q1, Point2d q2) =>
			new[] { (q1, q2), (P2(x1), q1), (P2(x2), q2) };
	}

	/// <summary>Measures along Rotation; the dimension line runs through DimLinePoint.</summary>
	public class RotatedDimension : Dimension
	{
		public Point3d XLine1Point { get; set; }
		public Point3d XLine2Point { get; set; }
		public Point3d DimLinePoint { get; set; }
		public double Rotation { get; set; }
		private Vector2d Axis => new Vector2d(Math.Cos(Rotation), Math.Sin(Rotation));
		private Point2d OnDimLine(Point3d pt) => P2(DimLinePoint) + Axis * (P2(pt) - P2(DimLinePoint)).DotProduct(Axis);
		internal override string Measurement => Format(Math.Abs((P2(XLine2Point) - P2(XLine1Point)).DotProduct(Axis)));
		internal override Point2d DefaultTextPosition => OnDimLine(XLine1Point) + (OnDimLine(XLine2Point) - OnDimLine(XLine1Point)) / 2;
		internal override double TextAngle => Rotation;
		internal override (Point2d, Point2d)[] Lines => LinearLines(XLine1Point, XLine2Point, OnDimLine(XLine1Point), OnDimLine(XLine2Point));
	}

	/// <summary>Measures the distance between the two points; the dimension line runs parallel to them through DimLinePoint.</summary>
	public class AlignedDimension : Dimension
	{
		public Point3d XLine1Point { get; set; }
		public Point3d XLine2Point { get; set; }
		public Point3d DimLinePoint { get; set; }
		private Vector2d Offset
		{
			get
			{
				Vector2d d = P2(XLine2Point) - P2(XLine1Point), n = new Vector2d(-d.Y, d.X) / d.Length;
				return n * (P2(DimLinePoint) - P2(XLine1Point)).DotProduct(n);
			}
		}
		internal override string Measurement => Format(P2(XLine1Point).GetDistanceTo(P2(XLine2Point)));
		internal override Point2d DefaultTextPosition => P2(XLine1Point) + (P2(XLine2Point) - P2(XLine1Point)) / 2 + Offset;
		internal override double TextAngle => (P2(XLine2Point) - P2(XLine1Point)).Angle;
		internal override (Point2d, Point2d)[] Lines => LinearLines(XLine1Point, XLine2Point, P2(XLine1Point) + Offset, P2(XLine2Point) + Offset);
	}

	/// <summary>Measures the angle between two lines, in the quarter where ArcPoint lies.</summary>
	public class LineAngularDimension2 : Dimension
	{
		public Point3d XLine1Start { get; set; }
		public Point3d XLine1End { get; set; }
		public Point3d XLine2Start { get; set; }
		public Point3d XLine2End { get; set; }
		public Point3d ArcPoint { get; set; }
		/// <summary>Where the two lines meet, and each line's direction turned toward the arc point.</summary>
		private (Point2d vertex, Vector2d arm1, Vector2d arm2) Arms
		{
			get
			{
				Point2d s1 = P2(XLine1Start), s2 = P2(XLine2Start);
				Vector2d d1 = P2(XLine1End) - s1, d2 = P2(XLine2End) - s2, w = s2 - s1;
				d1 = d1 / d1.Length;
				d2 = d2 / d2.Length;
				double cross = d1.X * d2.Y - d1.Y * d2.X;
				Point2d vertex = s1 + d1 * ((w.X * d2.Y - w.Y * d2.X) / cross);
				Vector2d r = P2(ArcPoint) - vertex;
				double along1 = (r.X * d2.Y - r.Y * d2.X) / cross, along2 = (d1.X * r.Y - d1.Y * r.X) / cross;
				return (vertex, along1 < 0 ? d1 * -1 : d1, along2 < 0 ? d2 * -1 : d2);
			}
		}
		internal override string Measurement => Format(Math.Acos(Math.Clamp(Arms.arm1.DotProduct(Arms.arm2), -1, 1)) * 180 / Math.PI) + "°";
		internal override Point2d DefaultTextPosition => P2(ArcPoint);
		internal override double TextAngle => 0;
		internal override (Point2d, Point2d)[] Lines
		{
			get
			{
				(Point2d v, Vector2d a1, Vector2d a2) = Arms;
				double r = P2(ArcPoint).GetDistanceTo(v);
				return new[] { (v, v + a1 * r), (v, v + a2 * r) };
			}
		}
	}

	public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
	{
		public const string ModelSpace = "*Model_Space";
		internal List<Entity> Entities = new List<Entity>();
		public ObjectId AppendEntity(Entity entity)
		{
			entity.ObjectId = new ObjectId(entity);
			entity.Database = entity.Database ?? Database;
			entity.Owner = Entities;
			Entities.Add(entity);
			return entity.ObjectId;
		}
		public IEnumerator<ObjectId> GetEnumerator() => Entities.Select(e => e.ObjectId).ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>Holds model space only.</summary>
	public class BlockTable : DBObject
	{
		internal BlockTableRecord ModelSpaceRecord;
		public ObjectId this[string name] => string.Equals(name, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase) ? ModelSpaceRecord.ObjectId : ObjectId.Null;
	}

	public class LayerTable : DBObject
	{
		internal List<LayerTableRecord> Records = new List<LayerTableRecord>();
		internal LayerTableRecord Find(string name) => Records.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
		public bool Has(string name) => Find(name) != null;
		/// <summary>A layer added with no line type gets Continuous.</summary>
		public ObjectId Add(LayerTableRecord record)
		{
			record.ObjectId = new ObjectId(record);
			record.Database = Database;
			record.Owner = Records;
			if (record.LinetypeObjectId.IsNull)
				record.LinetypeObjectId = Database.Linetype("Continuous");
			Records.Add(record);
			return record.ObjectId;
		}
	}

	public class LayerTableRecord : DBObject
	{
		public string Name { get; set; }
		public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
		public ObjectId LinetypeObjectId { get; set; }
	}

	public class LinetypeTableRecord : DBObject
	{
		public string Name { get; set; }
	}

	public class TransactionManager
	{
		public Transaction StartTransaction() => new Transaction();
	}

	public class Transaction : IDisposable
	{
		private readonly List<DBObject> added = new List<DBObject>();
		private bool committed;
		public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => id.GetObject(mode);
		public void AddNewlyCreatedDBObject(DBObject obj, bool add)
		{
			if (add)
				added.Add(obj);
		}
		public void Commit() => committed = true;
		public void Dispose()
		{
			if (!committed)
				added.ForEach(obj => obj.Owner?.Remove(obj));
		}
	}

	public class Database : IDisposable
	{
		internal BlockTableRecord ModelSpace;
		internal LayerTable Layers;
		/// <summary>Set when the database is an open document's; Locks counts that document's locks.</summary>
		internal bool InDocument;
		internal int Locks;
		/// <summary>The full path of the file read, which stays open, as in the host, until CloseInput or Dispose.</summary>
		private string input;
		private readonly BlockTable blocks;
		private readonly Dictionary<string, LinetypeTableRecord> linetypes = new Dictionary<string, LinetypeTableRecord>(StringComparer.OrdinalIgnoreCase);
		public Database(bool buildDefaultDrawing, bool noDocument)
		{
			ModelSpace = Resident(new BlockTableRecord());
			blocks = Resident(new BlockTable { ModelSpaceRecord = ModelSpace });
			Layers = Resident(new LayerTable());
			Layers.Add(new LayerTableRecord { Name = "0" });
		}
		private T Resident<T>(T obj) where T : DBObject
		{
			obj.Database = this;
			obj.ObjectId = new ObjectId(obj);
			return obj;
		}
		/// <summary>The line type of that name, made when first asked for.</summary>
		internal ObjectId Linetype(string name)
		{
			if (!linetypes.TryGetValue(name, out LinetypeTableRecord record))
				linetypes[name] = record = Resident(new LinetypeTableRecord { Name = name });
			return record.ObjectId;
		}
		public TransactionManager TransactionManager { get; } = new TransactionManager();
		public ObjectId BlockTableId => blocks.ObjectId;
		public ObjectId LayerTableId => Layers.ObjectId;
		public double Dimtxt { get; set; } = 2.5;
		public double Dimscale { get; set; } = 1.0;
		/// <summary>The stand-in's drawing file keeps no preview image.</summary>
		public System.Drawing.Bitmap ThumbnailBitmap => null;
		public string Filename { get; private set; } = "";
		public DwgVersion OriginalFileVersion => DwgVersion.Current;
		public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password, bool partialLoad)
		{
			DrawingFile.Read(this, fileName);
			Filename = fileName;
			input = System.IO.Path.GetFullPath(fileName);
		}
		/// <summary>Closes the file read; the stand-in has already read all of it.</summary>
		public void CloseInput(bool closeFile) => input = null;
		public void SaveAs(string fileName, DwgVersion version, bool makeBackup)
		{
			if (System.IO.Path.GetFullPath(fileName) == input)
				throw new System.IO.IOException("eFileSharingViolation: " + fileName + " is still open for reading");
			DrawingFile.Write(this, fileName);
			Filename = fileName;
		}
		public void Dispose() => input = null;
	}
}
