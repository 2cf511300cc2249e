// Stand-in for the CAD host's runtime and colour API (namespaces Teigha.Runtime and Teigha.Colors),
// with only the members that CP_DIM and the example host call.
using System;

namespace Teigha.Runtime
{
	[Flags]
	public enum CommandFlags { Modal = 0, NoHistory = 1 }

	/// <summary>Marks a command; the host runs it when its global name is typed.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandMethodAttribute : Attribute
	{
		public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
		{
			GlobalName = globalName;
		}
		public string GlobalName { get; }
	}

	public class RXClass
	{
		internal RXClass(string dxfName)
		{
			DxfName = dxfName;
		}
		public string DxfName { get; }
	}
}

namespace Teigha.Colors
{
	public enum ColorMethod { ByAci }

	public class Color
	{
		public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) => new Color { ColorIndex = colorIndex };
		internal short ColorIndex { get; private set; }
	}
}
