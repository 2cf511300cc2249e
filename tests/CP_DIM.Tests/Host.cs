using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CP_DIM.Tests
{
	/// <summary>Runs the example host, as a user does, on drawings in the stand-in's drawing file.</summary>
	static class Host
	{
		/// <summary>Runs the host on the drawings with the lines typed; returns what it printed.</summary>
		public static string Run(string typed, params string[] drawings) => RunIn(null, typed, drawings);

		/// <summary>The same, with the product environment folder that IniFile reads its settings from.</summary>
		public static string RunIn(string environmentFolder, string typed, params string[] drawings)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ExampleHost.dll"));
			drawings.ToList().ForEach(start.ArgumentList.Add);
			if (environmentFolder == null)
				start.Environment.Remove("CP_DIM_ENV_DIR");
			else
				start.Environment["CP_DIM_ENV_DIR"] = environmentFolder;
			using (Process host = Process.Start(start))
			{
				host.StandardInput.Write(typed);
				host.StandardInput.Close();
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				return output;
			}
		}

		/// <summary>Writes a drawing at folder/name under a new temporary folder and returns its path.</summary>
		public static string Drawing(string folder, string name, params string[] lines)
		{
			string path = Path.Combine(Path.GetTempPath(), "cp_dim_" + Guid.NewGuid().ToString("N"), folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, lines);
			return path;
		}

		/// <summary>A drawing of a straight bar 300 long and 50 wide, its ends on x = 0 and 300, with the lines given.</summary>
		public static string[] Bar(params string[] lines) =>
			new[] { "LAYER CENTER 1 CENTER", "LINE 0 0 0 300 0", "LINE 0 300 0 300 50", "LINE 0 300 50 0 50", "LINE 0 0 50 0 0" }.Concat(lines).ToArray();

		/// <summary>Runs DENKI_CP3D_DIM on the drawing and saves it; returns what the host printed.</summary>
		public static string Dimension(string path) => Run("DENKI_CP3D_DIM\nQSAVE\n", path);

		/// <summary>The fields of each line of that kind in a saved drawing.</summary>
		public static List<string[]> Read(string path, string kind) => File.ReadLines(path)
			.Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length > 0 && f[0] == kind).ToList();

		/// <summary>The measured value of each rotated dimension in a saved drawing, with the coordinate
		/// of its dimension line across the bar (y for a horizontal one), sorted.</summary>
		public static string[] Rotated(string path) => Read(path, "DIMROTATED")
			.Select(f => f[11] + (f[8] == "0" ? "@" + f[7] : "@x" + f[6])).OrderBy(v => v, StringComparer.Ordinal).ToArray();
	}
}
