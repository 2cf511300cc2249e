/*
 * Checks IniFile within this process, and the command's use of its settings in the host. The first
 * test switches CP_DIM_ENV_DIR between unset and a temporary folder, and removes the ini beside
 * the plug-in, again in a finally block, so no other test sees either change.
 */
using System;
using System.IO;
using Xunit;

namespace CP_DIM.Tests
{
	/// <summary>IniFile, and the commands honouring its settings.</summary>
	public class SettingsTests
	{
		[Fact]
		public void ReadsTheEnvironmentsIniElseTheOneBesideThePlugIn()
		{
			string beside = Path.Combine(AppContext.BaseDirectory, "CP_DIM.ini");
			string environment = Path.Combine(Path.GetTempPath(), "cp_dim_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(environment, "Preferences"));
			File.WriteAllText(Path.Combine(environment, "Preferences", "CP3D_SECTION.ini"), "[Test]\nkey =  from environment \n");
			File.Delete(beside);
			try
			{
				Environment.SetEnvironmentVariable("CP_DIM_ENV_DIR", null);
				IniFile ini = new IniFile();
				// With no ini present, GetValue gives the default and the indexer gives an empty
				// string.
				Assert.Equal("15", ini.GetValue("TEST", "KEY", "15"));
				Assert.Equal("", ini["TEST", "KEY"]);
				ini["TEST", "KEY"] = "beside";
				ini["TEST", "OTHER"] = "2";
				// Sections and keys match in any case, and writes land in the ini beside the
				// plug-in.
				Assert.Equal("beside", new IniFile().GetValue("test", "key", "15"));
				Assert.Equal("2", new IniFile()["Test", "other"]);
				Assert.True(File.Exists(beside));
				Environment.SetEnvironmentVariable("CP_DIM_ENV_DIR", environment);
				// With the variable set, only the environment's Preferences/CP3D_SECTION.ini is
				// read, with its value trimmed, so OTHER falls back to the default.
				Assert.Equal("from environment", new IniFile()["TEST", "KEY"]);
				Assert.Equal("15", new IniFile().GetValue("TEST", "OTHER", "15"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("CP_DIM_ENV_DIR", null);
				File.Delete(beside);
			}
		}

		[Fact]
		public void CommandsReadTheLayersLineTypeAndSpacingSet()
		{
			string environment = Path.GetDirectoryName(Host.Drawing("Preferences", "CP3D_SECTION.ini",
				"[LAYER]", "LINE = OUT,AX", "DIM = MYDIM", "[LINETYPE]", "HOLE=AXIS", "[SIZE]", "Dim=5"));
			string path = Host.Drawing("10x50", "INI_SECTION.dwg", "LAYER AX 1 AXIS", "LINE OUT 0 0 300 0", "LINE OUT 300 0 300 50",
				"LINE OUT 300 50 0 50", "LINE OUT 0 50 0 0", "LINE AX 100 -5 100 55", "LINE 0 200 -5 200 55 CENTER");
			// The ini's folder is .../Preferences, so its parent is passed as the environment
			// folder.
			Host.RunIn(Path.GetDirectoryName(environment), "DENKI_CP3D_DIM\nQSAVE\n", path);
			// Only the line on layer AX counts as a hole, while the CENTER-linetype line at 200
			// does not. Dim=5 moves the rows to -7.5 and -15.
			Assert.Equal(new[] { "100@-7.5", "300@-15" }, Host.Rotated(path));
			Assert.All(Host.Read(path, "DIMROTATED"), f => Assert.Equal("MYDIM", f[1]));
		}
	}
}
