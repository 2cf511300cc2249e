// Stand-in for the CAD host's application and editor API (namespaces Bricscad.ApplicationServices
// and Bricscad.EditorInput), with only the members that CP_DIM and the example host call. The
// editor reads its answers from standard input (end of input is a cancel) and prints its messages
// to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace Bricscad.ApplicationServices
{
	public static class Application
	{
		private static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["THUMBSIZE"] = 3 };
		public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
		public static object GetSystemVariable(string name) => variables[name];
		public static void SetSystemVariable(string name, object value) => variables[name] = value;
	}

	public class DocumentCollection : IEnumerable<Document>
	{
		private readonly List<Document> documents = new List<Document>();
		public Document MdiActiveDocument { get; private set; }
		/// <summary>Opens a drawing file as a document and makes it the active one.</summary>
		public Document Open(string fileName)
		{
			Database db = new Database(false, true);
			db.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, true, "", true);
			db.CloseInput(true);
			return Add(new Document(Path.GetFullPath(fileName), db));
		}
		/// <summary>Makes a new empty drawing, named but not saved, the active document.</summary>
		public Document Add(string fileName) => Add(new Document(Path.GetFullPath(fileName), new Database(true, true)));
		private Document Add(Document doc)
		{
			documents.Add(doc);
			MdiActiveDocument = doc;
			return doc;
		}
		public IEnumerator<Document> GetEnumerator() => documents.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Document
	{
		internal Document(string name, Database db)
		{
			Name = name;
			Database = db;
			Editor = new Editor(db);
			db.InDocument = true;
		}
		/// <summary>The drawing's full path.</summary>
		public string Name { get; }
		public Database Database { get; }
		public Editor Editor { get; }
		/// <summary>Lets the document's drawing be written until the lock is disposed; locks nest.</summary>
		public DocumentLock LockDocument()
		{
			Database.Locks++;
			return new DocumentLock(Database);
		}
	}

	public class DocumentLock : IDisposable
	{
		private readonly Database db;
		internal DocumentLock(Database db)
		{
			this.db = db;
		}
		public void Dispose() => db.Locks--;
	}
}

namespace Bricscad.EditorInput
{
	public enum PromptStatus { OK, Cancel, Error }

	public class PromptResult
	{
		internal PromptResult(PromptStatus status, string stringResult)
		{
			Status = status;
			StringResult = stringResult;
		}
		public PromptStatus Status { get; }
		public string StringResult { get; }
	}

	public class SelectionSet
	{
		private readonly ObjectId[] ids;
		internal SelectionSet(ObjectId[] ids)
		{
			this.ids = ids;
		}
		public ObjectId[] GetObjectIds() => ids;
	}

	public class PromptSelectionResult
	{
		internal PromptSelectionResult(PromptStatus status, SelectionSet value)
		{
			Status = status;
			Value = value;
		}
		public PromptStatus Status { get; }
		public SelectionSet Value { get; }
	}

	/// <summary>Layer names (DxfCode.LayerName) and entity types (DxfCode.Start), each a comma list.</summary>
	public class SelectionFilter
	{
		internal readonly TypedValue[] Values;
		public SelectionFilter(TypedValue[] values)
		{
			Values = values;
		}
	}

	public class Editor
	{
		private readonly Database db;
		internal Editor(Database db)
		{
			this.db = db;
		}
		public PromptResult GetString(string message)
		{
			Console.Write(message + ": ");
			string answer = Console.ReadLine();
			return new PromptResult(answer == null ? PromptStatus.Cancel : PromptStatus.OK, answer);
		}
		public void WriteMessage(string message) => Console.Write(message);
		/// <summary>The model space entities that every value of the filter lets through, names compared without regard to case.</summary>
		public PromptSelectionResult SelectAll(SelectionFilter filter)
		{
			bool Passes(TypedValue v, Entity e)
			{
				string name = v.TypeCode == (int)DxfCode.LayerName ? e.Layer : v.TypeCode == (int)DxfCode.Start ? e.DxfName : null;
				return name == null || ((string)v.Value).Split(',').Any(s => string.Equals(s.Trim(), name, StringComparison.OrdinalIgnoreCase));
			}
			ObjectId[] ids = db.ModelSpace.Entities.Where(e => filter.Values.All(v => Passes(v, e))).Select(e => e.ObjectId).ToArray();
			return new PromptSelectionResult(ids.Length > 0 ? PromptStatus.OK : PromptStatus.Error, new SelectionSet(ids));
		}
	}
}
