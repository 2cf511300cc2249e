using System.IO;
using Xunit;

namespace CP_DIM.Tests
{
	public class CommandTests
	{
		[Fact]
		public void DimensionsTheSampleBar()
		{
			string path = Host.Drawing("10x50", "BAR_FRONT.dwg", File.ReadAllLines(Path.Combine("sample", "10x50", "BAR_FRONT.dwg")));
			string printed = Host.Run("DENKI_CP3D_DIM\nQSAVE\n", path);
			Assert.Contains("1件の銅帯に寸法を記入しました。", printed);
			// The overall length, and the hole chain from the bar's end.
			Assert.Equal(new[] { "120", "200", "40" }, Host.Rotated(path));
			Assert.All(Host.Read(path, "DIMROTATED"), f => Assert.Equal("DIM", f[1]));
		}
	}
}
