/*
 * Drive the DENKI_CP3D_DIM command end to end. Each test writes a drawing as text lines into a
 * folder whose name gives the bar's size, runs the example host on it with QSAVE, and reads the
 * saved file back. Host.Rotated gives each rotated dimension as value@row, sorted ordinally. On
 * the bar spanning x 0 to 300 and y 0 to 50, the rows below it read -17.5, -35, -52.5 and so on,
 * 17.5 apart, and "40" sorts after "200".
 */
using System.IO;
using Xunit;

namespace CP_DIM.Tests
{
	/// <summary>DENKI_CP3D_DIM, run through the example host on drawings saved and read back.</summary>
	public class CommandTests
	{
		/// <summary>
		/// Written right after a center line, this gives that hole diameter 13, so the two holes
		/// carrying it share one chain.
		/// </summary>
		const string Hole13 = "XDATA ZalleTia_CP3D_HoleDiameter 13";

		[Fact]
		public void DimensionsTheSampleBar()
		{
			// The sample is copied into a new 10x50 folder, since the test cases below show the
			// bar's width is matched against the folder name.
			string path = Host.Drawing("10x50", "BAR_FRONT.dwg", File.ReadAllLines(Path.Combine("sample", "10x50", "BAR_FRONT.dwg")));
			Assert.Contains("1件の銅帯に寸法を記入しました。", Host.Dimension(path));
			// The overall length, and the hole chain from the bar's end.
			Assert.Equal(new[] { "120@-17.5", "200@-35", "40@-17.5" }, Host.Rotated(path));
			// Field 1 is the layer, which is DIM here; SettingsTests shows an ini changing it to
			// MYDIM.
			Assert.All(Host.Read(path, "DIMROTATED"), f => Assert.Equal("DIM", f[1]));
		}

		/// <summary>
		/// A bar 50 wide is found in a SECTION view under 10x50 and in a FRONT view under 50x10,
		/// but not in a FRONT view under 10x50. So which number of the folder name must match
		/// depends on the view. A TOP view, or a folder name without its first number, prints no
		/// bar message at all.
		/// </summary>
		[Theory]
		[InlineData("10x50", "BAR_SECTION.dwg", "1件の銅帯に寸法を記入しました。")]
		[InlineData("50x10", "BAR_FRONT.dwg", "1件の銅帯に寸法を記入しました。")]
		[InlineData("10x50", "BAR_FRONT.dwg", "寸法を記入する銅帯がありません。")]
		[InlineData("10x50", "BAR_TOP.dwg", null)]
		[InlineData("x50", "BAR_SECTION.dwg", null)]
		public void BarEndsAreAsWideAsTheFolderNameSaysForTheView(string folder, string name, string message)
		{
			string path = Host.Drawing(folder, name, Host.Bar());
			string printed = Host.Dimension(path);
			if (message == null)
				Assert.DoesNotContain("銅帯", printed);
			else
				Assert.Contains(message, printed);
			// Only a bar that is found gets dimensioned, and with no holes it gets just its
			// overall 300 in the first row.
			Assert.Equal(message == "1件の銅帯に寸法を記入しました。" ? new[] { "300@-17.5" } : new string[0], Host.Rotated(path));
		}

		[Fact]
		public void HolesBehindHiddenCirclesOrLinesAreLeftOut()
		{
			string path = Host.Drawing("10x50", "HID_SECTION.dwg", Host.Bar(
				"LINE CENTER 30 -5 30 55", "LINE CENTER 100 -5 100 55", "CIRCLE 0 100 25 6.5 HIDDEN",
				"LINE CENTER 200 -5 200 55", "LINE 0 195 20 205 20 HIDDEN2", "LINE CENTER 270 -5 270 55"));
			Host.Dimension(path);
			// The hole lines at 100 and 200 lie under the hidden circle and the hidden line, so
			// only 30 and 270 remain: 30 from the end, 240 between them, and the overall 300 one
			// row out.
			Assert.Equal(new[] { "240@-17.5", "300@-35", "30@-17.5" }, Host.Rotated(path));
		}

		[Fact]
		public void EachHoleDiameterGetsItsOwnChainOneRowFurtherOut()
		{
			string path = Host.Drawing("10x50", "DIA_SECTION.dwg", Host.Bar("LINE CENTER 30 -5 30 55", Hole13,
				"LINE CENTER 270 -5 270 55", Hole13, "LINE CENTER 150 -5 150 55", "XDATA ZalleTia_CP3D_HoleDiameter 11"));
			Host.Dimension(path);
			// The single diameter-11 hole at 150 takes the first row, the two diameter-13 holes
			// chain 30 and 240 in the second, and the overall length drops to the third.
			Assert.Equal(new[] { "150@-17.5", "240@-35", "300@-52.5", "30@-35" }, Host.Rotated(path));
		}

		[Fact]
		public void CenterLinesOnOneAxisMakeOneHole()
		{
			string path = Host.Drawing("10x50", "AXIS_SECTION.dwg", Host.Bar(
				"LINE CENTER 100 6.5 100 18.5", "LINE CENTER 100 31.5 100 43.5", "LINE CENTER 200 6.5 200 18.5"));
			Host.Dimension(path);
			// The two short lines at x 100 share one axis, so the chain runs 0 to 100 and 100 to
			// 200, with no zero step between them.
			Assert.Equal(new[] { "100@-17.5", "100@-17.5", "300@-35" }, Host.Rotated(path));
		}

		[Fact]
		public void CrowdedChainTextsAreMovedAndRowsSpreadOneApart()
		{
			string path = Host.Drawing("10x50", "ROW_SECTION.dwg", Host.Bar(
				"LINE CENTER 100 -5 100 55", "LINE CENTER 102 -5 102 55", "LINE CENTER 104 -5 104 55"));
			Host.Dimension(path);
			// The chain 100, 2, 2 fills three rows, which pushes the overall 300 to the fourth, at
			// -70.
			Assert.Equal(new[] { "100@-17.5", "2@-35", "2@-52.5", "300@-70" }, Host.Rotated(path));
			// The last text of the chain moved off the one before it, past the dimension's end.
			Assert.Contains(Host.Read(path, "DIMROTATED"), f => f[2] == "102" && f[9] == "106");
		}

		[Fact]
		public void FilletedPolylineBendIsWalkedAroundItsSharpCorners()
		{
			string path = Host.Drawing("10x50", "L_SECTION.dwg", "LAYER CENTER 1 CENTER",
				"LWPOLYLINE 0 1 8 0 0 0 180 0 0.41421356237 200 20 0 200 150 0 150 150 0 150 60 -0.41421356237 140 50 0 0 50 0",
				"LINE CENTER 50 -5 50 55", "LINE CENTER 145 100 205 100");
			Host.Dimension(path);
			// Bulge 0.41421356237 is tan 22.5°, so each bend is a quarter-circle fillet. The 200
			// runs from x 0 to the sharp corner at x 200, and the 150 from y 0 to y 150. The
			// upright leg's dimensions lie right of x 200, at 217.5 and 235.
			Assert.Equal(new[] { "150@x235", "200@-35", "50@-17.5", "50@x217.5" }, Host.Rotated(path));
		}

		[Fact]
		public void SlantedEdgesGetAlignedAndAngularDimensions()
		{
			string path = Host.Drawing("10x50", "SLANT_SECTION.dwg", "LINE 0 0 0 100 0", "LINE 0 100 0 200 100",
				"LINE 0 200 100 164.64 135.36", "LINE 0 164.64 135.36 79.29 50", "LINE 0 79.29 50 0 50", "LINE 0 0 50 0 0",
				"LINE CENTER 153.54 46.46 111.1 88.9 CENTER");
			Host.Dimension(path);
			// 141.42 is the slanted edge from (100,0) to (200,100), which is 100·√2.
			Assert.Equal(new[] { "141.42", "70.89" }, Host.Read(path, "DIMALIGNED").ConvertAll(f => f[10]));
			// 135° is the angle at (100,0) between the bottom edge and the slant.
			Assert.Equal("135°", Assert.Single(Host.Read(path, "DIMANGULAR"))[14]);
		}

		[Fact]
		public void SideViewsPutTheirDimensionsAwayFromTheCenterView()
		{
			// A lone arc, drawn first, is no part; the center view, one left of it and one above.
			string path = Host.Drawing("10x50", "VIEWS_SECTION.dwg", Host.Bar("ARC 0 1000 1000 10 0 90",
				"LINE 0 -400 0 -100 0", "LINE 0 -100 0 -100 50", "LINE 0 -100 50 -400 50", "LINE 0 -400 50 -400 0",
				"LINE 0 0 100 300 100", "LINE 0 300 100 300 150", "LINE 0 300 150 0 150", "LINE 0 0 150 0 100"));
			Assert.Contains("3件の銅帯に寸法を記入しました。", Host.Dimension(path));
			// The center and left views both keep their row below at -17.5, while the view above
			// the center gets its row above its top edge, at 150 + 17.5.
			Assert.Equal(new[] { "300@-17.5", "300@-17.5", "300@167.5" }, Host.Rotated(path));
			// A top view bent back over its lower end, which starts the walk: no overall dimension
			// fits above that end, so it gets none, and the later steps still go right and above.
			path = Host.Drawing("10x50", "HOOK_SECTION.dwg", Host.Bar(
				"LINE 0 -400 0 -100 0", "LINE 0 -100 0 -100 50", "LINE 0 -100 50 -400 50", "LINE 0 -400 50 -400 0",
				"LINE 0 100 100 100 150", "LINE 0 100 100 300 100", "LINE 0 300 100 300 260", "LINE 0 300 260 0 260",
				"LINE 0 0 260 0 210", "LINE 0 0 210 250 210", "LINE 0 250 210 250 150", "LINE 0 250 150 100 150"));
			Assert.Contains("3件の銅帯に寸法を記入しました。", Host.Dimension(path));
			// The top view's rise from y 100 to 260 measures 160, placed right of x 300 at 317.5.
			// Its top edge, 300 long, sits above y 260 at 277.5.
			Assert.Equal(new[] { "160@x317.5", "300@-17.5", "300@-17.5", "300@277.5" }, Host.Rotated(path));
		}

		[Fact]
		public void LabelsPointingAtAHoleAreRestackedBesideIt()
		{
			string path = Host.Drawing("10x50", "LABEL_SECTION.dwg", Host.Bar("LINE CENTER 102 -5 102 55",
				"MLEADER 0 102 55 110 70 2.5 0 2.5 2.5 A", "MLEADER 0 200 55 210 70 2.5 0 2.5 2.5 B"));
			Host.Dimension(path);
			// Label A points at the hole at x 102, so it is moved left of it to 97, 61.25 with its
			// 2.5 field negated. Label B, at x 200 where there is no hole, stays as written.
			Assert.Equal(new[] { "MLEADER 0 102 55 97 61.25 -2.5 -0 2.5 2.5 A", "MLEADER 0 200 55 210 70 2.5 0 2.5 2.5 B" },
				Host.Read(path, "MLEADER").ConvertAll(f => string.Join(" ", f)));
		}
	}
}
