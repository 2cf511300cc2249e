// The stand-in's drawing file, in place of the CAD host's own drawing format: plain text, one object
// a line, fields split by white space, lengths in drawing units and angles in degrees. The README
// describes each line; what SaveAs writes, ReadDwgFile reads back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
	/// <summary>
	/// Read turns each text line into a setting, a layer or a model space entity in the field order
	/// Write uses, adding any layer an entity names and attaching each XDATA line to the entity
	/// read before it. Fields past an entity line's fixed count give its line type, which Write
	/// adds only when not ByLayer; a dimension's written measurement falls inside that count and is
	/// skipped on reading, and an MLEADER's text takes all remaining fields.
	/// </summary>
	internal static class DrawingFile
	{
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		internal static void Read(Database db, string path)
		{
			Entity last = null;
			foreach (string text in File.ReadAllLines(path))
			{
				string[] f = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length == 0 || f[0].StartsWith("#"))
					continue;
				double D(int i) => double.Parse(f[i], Inv);
				Point3d P(int i) => new Point3d(D(i), D(i + 1), 0);
				double Rad(int i) => D(i) * Math.PI / 180;
				Entity ent;
				int fields;
				switch (f[0].ToUpperInvariant())
				{
					case "DIMTXT":
						db.Dimtxt = D(1);
						continue;
					case "DIMSCALE":
						db.Dimscale = D(1);
						continue;
					case "LAYER":
						LayerTableRecord layer = Layer(db, f[1]);
						layer.Color = Color.FromColorIndex(ColorMethod.ByAci, short.Parse(f[2], Inv));
						layer.LinetypeObjectId = db.Linetype(f[3]);
						continue;
					case "XDATA":
						last.XData.Add((f[1], string.Join(" ", f.Skip(2))));
						continue;
					case "LINE":
						ent = new Line(P(2), P(4));
						fields = 6;
						break;
					case "ARC":
						ent = new Arc(P(2), D(4), Rad(5), Rad(6));
						fields = 7;
						break;
					case "CIRCLE":
						ent = new Circle(P(2), D(4));
						fields = 5;
						break;
					case "LWPOLYLINE":
						Polyline poly = new Polyline { Closed = f[2] == "1" };
						int count = int.Parse(f[3], Inv);
						for (int i = 0; i < count; i++)
							poly.Vertices.Add((new Point2d(D(4 + 3 * i), D(5 + 3 * i)), D(6 + 3 * i)));
						ent = poly;
						fields = 4 + 3 * count;
						break;
					case "MLEADER":
						ent = new MLeader { Tip = P(2), Landing = P(4), Dogleg = new Vector3d(D(6), D(7), 0), TextHeight = D(8), ArrowSize = D(9), Text = string.Join(" ", f.Skip(10)) };
						fields = f.Length;
						break;
					case "DIMROTATED":
						ent = new RotatedDimension { XLine1Point = P(2), XLine2Point = P(4), DimLinePoint = P(6), Rotation = Rad(8), TextPosition = P(9) };
						fields = 12;
						break;
					case "DIMALIGNED":
						ent = new AlignedDimension { XLine1Point = P(2), XLine2Point = P(4), DimLinePoint = P(6), TextPosition = P(8) };
						fields = 11;
						break;
					case "DIMANGULAR":
						ent = new LineAngularDimension2 { XLine1Start = P(2), XLine1End = P(4), XLine2Start = P(6), XLine2End = P(8), ArcPoint = P(10), TextPosition = P(12) };
						fields = 15;
						break;
					default:
						throw new FormatException(path + ": not a drawing line: " + text);
				}
				ent.Layer = Layer(db, f[1]).Name;
				if (f.Length > fields)
					ent.Linetype = f[fields];
				(ent as Dimension)?.SetDatabaseDefaults(db);
				db.ModelSpace.AppendEntity(ent);
				last = ent;
			}
		}

		/// <summary>The layer of that name, added when the drawing does not have it yet.</summary>
		private static LayerTableRecord Layer(Database db, string name)
		{
			if (!db.Layers.Has(name))
				db.Layers.Add(new LayerTableRecord { Name = name });
			return db.Layers.Find(name);
		}

		internal static void Write(Database db, string path)
		{
			string N(double d) => d.ToString("R", Inv);
			string P(Point3d p) => N(p.X) + " " + N(p.Y);
			string Deg(double rad) => N(Math.Round(rad * 180 / Math.PI, 10));
			List<string> lines = new List<string> { "DIMTXT " + N(db.Dimtxt), "DIMSCALE " + N(db.Dimscale) };
			foreach (LayerTableRecord layer in db.Layers.Records)
				lines.Add($"LAYER {layer.Name} {layer.Color.ColorIndex} {((LinetypeTableRecord)layer.LinetypeObjectId.GetObject(OpenMode.ForRead)).Name}");
			foreach (Entity e in db.ModelSpace.Entities)
			{
				string line = e switch
				{
					Line l => $"LINE {e.Layer} {P(l.StartPoint)} {P(l.EndPoint)}",
					Arc a => $"ARC {e.Layer} {P(a.Center)} {N(a.Radius)} {Deg(a.StartAngle)} {Deg(a.EndAngle)}",
					Circle c => $"CIRCLE {e.Layer} {P(c.Center)} {N(c.Radius)}",
					Polyline p => $"LWPOLYLINE {e.Layer} {(p.Closed ? 1 : 0)} {p.Vertices.Count} " + string.Join(" ", p.Vertices.Select(v => $"{N(v.pt.X)} {N(v.pt.Y)} {N(v.bulge)}")),
					MLeader m => $"MLEADER {e.Layer} {P(m.Tip)} {P(m.Landing)} {N(m.Dogleg.X)} {N(m.Dogleg.Y)} {N(m.TextHeight)} {N(m.ArrowSize)} {m.Text}",
					RotatedDimension d => $"DIMROTATED {e.Layer} {P(d.XLine1Point)} {P(d.XLine2Point)} {P(d.DimLinePoint)} {Deg(d.Rotation)} {P(d.TextPosition)} {d.Measurement}",
					AlignedDimension d => $"DIMALIGNED {e.Layer} {P(d.XLine1Point)} {P(d.XLine2Point)} {P(d.DimLinePoint)} {P(d.TextPosition)} {d.Measurement}",
					LineAngularDimension2 d => $"DIMANGULAR {e.Layer} {P(d.XLine1Start)} {P(d.XLine1End)} {P(d.XLine2Start)} {P(d.XLine2End)} {P(d.ArcPoint)} {P(d.TextPosition)} {d.Measurement}",
					_ => throw new NotSupportedException("The drawing file has no line for " + e.DxfName)
				};
				if (!(e is MLeader) && !string.Equals(e.Linetype, "ByLayer", StringComparison.OrdinalIgnoreCase))
					line += " " + e.Linetype;
				lines.Add(line);
				lines.AddRange(e.XData.Select(x => $"XDATA {x.app} {x.value}"));
			}
			File.WriteAllLines(path, lines);
		}
	}
}
