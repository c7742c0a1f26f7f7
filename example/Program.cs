using System.Collections;

namespace RuntimeUndo.Example {
	/// <summary>
	/// A caller of the library: edits a value of its own, undoes and redoes the edits.
	/// </summary>
	internal static class Program {
		private static UndoManager s_Manager = new UndoManager();
		private static int s_Value;

		/// <summary>
		/// Records an edit; its undo action sets the old value back through Set, so undoing
		/// records the redo step.
		/// </summary>
		private static void Set(string inName, int inValue) {
			int old = s_Value;
			s_Manager.BeginGroup(inName);
			s_Manager.RegisterUndo(inName, () => Set(inName, old));
			s_Value = inValue;
			s_Manager.CommitGroup();
		}

		private static void Print(string inStep) {
			System.Console.WriteLine(inStep + ": value " + s_Value + ", undo '" + s_Manager.GetUndoName()
				+ "', redo '" + s_Manager.GetRedoName() + "'");
		}

		/// <summary>
		/// Steps an enumerator once a frame, running the enumerators it yields first.
		/// </summary>
		private static void Run(IEnumerator inRoutine) {
			System.Collections.Generic.Stack<IEnumerator> routines
				= new System.Collections.Generic.Stack<IEnumerator>();
			routines.Push(inRoutine);
			while(routines.Count > 0) {
				if(!routines.Peek().MoveNext()) {
					routines.Pop();
				} else if(routines.Peek().Current is IEnumerator) {
					routines.Push((IEnumerator)routines.Peek().Current);
				}
			}
		}

		private static void Main() {
			Set("set to 1", 1);
			Print("edit");
			Set("set to 2", 2);
			Print("edit");
			Set("set to 3", 3);
			Print("edit");
			s_Manager.Undo();
			Print("undo");
			Run(s_Manager.UndoAsync());
			Print("undo async");
			s_Manager.Redo();
			Print("redo");
			s_Manager.Redo();
			Print("redo");
		}
	}
}
