using System.IO;
using Xunit;

namespace CP_DIM.Tests
{
	/// <summary>DENKI_CP3D_DIM_BATCH, run through the example host.</summary>
	public class BatchTests
	{
		[Fact]
		public void DimensionsOpenDrawingsInPlaceAndSavesTheOthers()
		{
			string open = Host.Drawing("10x50", "OPEN_SECTION.dwg", Host.Bar());
			string disk = Host.Drawing("10x50", "DISK_SECTION.dwg", Host.Bar("LINE CENTER 100 -5 100 55"));
			string list = Path.Combine(Path.GetDirectoryName(disk), "list.txt");
			File.WriteAllLines(list, new[] { open, "  " + disk + " ", disk + ".missing" });
			string before = File.ReadAllText(open);
			// The listed open drawing is not the active one, which is a third drawing left out of the list.
			string active = Host.Drawing("10x50", "ACTIVE_SECTION.dwg", Host.Bar());
			Assert.Contains("2件の銅帯に寸法を記入しました。", Host.Run("DENKI_CP3D_DIM_BATCH\n" + list + "\n", open, active));
			Assert.Equal(before, File.ReadAllText(open));
			Assert.Equal(new[] { "100@-17.5", "300@-35" }, Host.Rotated(disk));
		}

		[Fact]
		public void MissingListFileDimensionsNothing()
		{
			string open = Host.Drawing("10x50", "OPEN_SECTION.dwg", Host.Bar());
			string printed = Host.Run("DENKI_CP3D_DIM_BATCH\n" + open + ".list\nQSAVE\n", open);
			Assert.Contains("寸法を記入する銅帯がありません。", printed);
			Assert.Empty(Host.Rotated(open));
		}
	}
}
