// The example host: does the CAD host's part for CP_DIM, and nothing more. It opens the drawing
// files named on its command line as documents (the last one active; with none, one new empty
// drawing), loads CP_DIM.dll, and runs each command typed on standard input by its
// [CommandMethod] global name, with the active document locked as the host does for a modal
// command; a command's prompts read their answers from the lines that follow.
// QSAVE saves the active drawing to its file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bricscad.ApplicationServices;
using Teigha.Runtime;

public static class Program
{
	public static void Main(string[] args)
	{
		foreach (string path in args)
			Application.DocumentManager.Open(path);
		if (args.Length == 0)
			Application.DocumentManager.Add("Drawing1.dwg");
		Assembly plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "CP_DIM.dll"));
		Dictionary<string, MethodInfo> commands = plugin.GetTypes().SelectMany(t => t.GetMethods())
			.Where(m => m.GetCustomAttribute<CommandMethodAttribute>() != null)
			.ToDictionary(m => m.GetCustomAttribute<CommandMethodAttribute>().GlobalName.ToUpperInvariant());
		Dictionary<Type, object> instances = new Dictionary<Type, object>();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string name = line.Trim().ToUpperInvariant();
			Document doc = Application.DocumentManager.MdiActiveDocument;
			if (name.Length == 0)
				continue;
			if (name == "QSAVE")
				doc.Database.SaveAs(doc.Name, doc.Database.OriginalFileVersion, true);
			else if (commands.TryGetValue(name, out MethodInfo command))
			{
				if (!instances.ContainsKey(command.DeclaringType))
					instances[command.DeclaringType] = Activator.CreateInstance(command.DeclaringType);
				using (doc.LockDocument())
					command.Invoke(instances[command.DeclaringType], null);
			}
			else
				Console.Write("\nUnknown command: " + name);
		}
		Console.WriteLine();
	}
}
