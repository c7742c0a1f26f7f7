/*
 * Tests for UndoManager, each on a fresh instance, so the manager and fields start empty for every
 * test. Edits go through Set, which opens a group, registers an undo that calls Set again with the
 * old value and commits. Undoing such an edit therefore records its redo step. SetAsync is the
 * same as a routine that yields one frame first, and Run drives routines to completion in one
 * call. The tests check grouping, undo order, redo dropping, capacity, notifications, queries and
 * the calls that are refused.
 */
using System.Collections;
using Xunit;

namespace RuntimeUndo.Tests {
	public sealed class UndoManagerTests {
		private UndoManager m_Manager = new UndoManager();
		private int m_Value;
		/// <summary>
		/// State of the manager as SetAsync sees it after its first yield, so a test can check
		/// which state an async action runs in.
		/// </summary>
		private UndoState m_SeenState;

		/// <summary>
		/// An edit as a caller records it: its undo action sets the old value through Set again,
		/// so undoing records the redo step.
		/// </summary>
		private void Set(string inName, int inValue) {
			// Captured before the change so that the undo closure restores this value and not the
			// new one.
			int old = m_Value;
			m_Manager.BeginGroup(inName);
			m_Manager.RegisterUndo(inName, () => Set(inName, old));
			m_Value = inValue;
			m_Manager.CommitGroup();
		}

		private IEnumerator SetAsync(int inValue) {
			int old = m_Value;
			// Reading State only after one yield checks the state while the routine is being
			// stepped by the driver, not merely when it is created.
			yield return null;
			m_SeenState = m_Manager.State;
			m_Manager.BeginGroup("async");
			m_Manager.RegisterUndo("async", () => SetAsync(old));
			m_Value = inValue;
			m_Manager.CommitGroup();
		}

		/// <summary>
		/// Steps an enumerator and the enumerators it yields, one step a frame.
		/// </summary>
		private static void Run(IEnumerator inRoutine) {
			// The stack holds nested routines: a yielded IEnumerator is pushed and run to its end
			// before its parent resumes, and any other yielded value, such as null, just costs one
			// more step.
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

		[Fact]
		public void RecordNestsGroupsAndNamesAnUnnamedGroupFromInside() {
			// An unnamed outer group and an empty-named inner group: the test expects the outer
			// group to take the name "move" from inside, and both actions (from inner and outer)
			// to end up in one group, hence the count of 2.
			m_Manager.BeginGroup(null);
			m_Manager.BeginGroup("");
			m_Manager.RegisterUndo("move", () => {});
			m_Manager.CommitGroup();
			m_Manager.RegisterUndo(null, () => {});
			m_Manager.CommitGroup();

			Assert.Equal("move", m_Manager.GetUndoName());
			Assert.Equal(2, m_Manager.UndoActionCount());
		}

		[Fact]
		public void UndoRevertsNewestGroupNewestActionFirstAndRecordsRedo() {
			System.Collections.Generic.List<string> calls
				= new System.Collections.Generic.List<string>();
			// "first" holds one action that changes the value; "pair" holds two that only log, so
			// undoing "pair" leaves the value at 1.
			Set("first", 1);
			m_Manager.BeginGroup("pair");
			m_Manager.RegisterUndo("a", () => calls.Add("a"));
			m_Manager.RegisterUndo("b", () => calls.Add("b"));
			m_Manager.CommitGroup();

			m_Manager.Undo();
			Assert.Equal(new[] { "b", "a" }, calls);
			Assert.Equal(1, m_Value);

			// This runs Set("first", 0), whose group is recorded as one redo action under the name
			// "first".
			m_Manager.Undo();
			Assert.Equal(0, m_Value);
			Assert.Equal("first", m_Manager.GetRedoName());
			Assert.Equal(1, m_Manager.RedoActionCount());
		}

		[Fact]
		public void RedoReplaysAndRecordsUndoAgain() {
			Set("a", 1);
			Set("b", 2);
			m_Manager.Undo();
			m_Manager.Undo();

			m_Manager.Redo();
			Assert.Equal(1, m_Value);
			m_Manager.Redo();
			Assert.Equal(2, m_Value);
			Assert.False(m_Manager.CanRedo);
			m_Manager.Undo();
			Assert.Equal(1, m_Value);
			Assert.Equal("b", m_Manager.GetRedoName());
		}

		[Fact]
		public void NewGroupDropsRedoHistoryUnlessEmpty() {
			Set("a", 1);
			m_Manager.Undo();

			// An empty group: CanRedo stays true here, while the full edit below drops the redo
			// history.
			m_Manager.BeginGroup("empty");
			m_Manager.CommitGroup();
			Assert.True(m_Manager.CanRedo);
			Assert.Equal("a", m_Manager.GetRedoName());

			Set("b", 2);
			Assert.False(m_Manager.CanRedo);
			Assert.Null(m_Manager.GetRedoName());
		}

		[Fact]
		public void AsyncUndoAndRedoRunFrameByFrameInTheirState() {
			m_Manager.BeginGroup("async");
			m_Manager.RegisterUndo("async", () => SetAsync(0));
			m_Value = 1;
			m_Manager.CommitGroup();

			Run(m_Manager.UndoAsync());
			Assert.Equal(UndoState.Undoing, m_SeenState);
			Assert.Equal(UndoState.Doing, m_Manager.State);
			Assert.Equal(0, m_Value);

			// The redo step was recorded by SetAsync during the undo, so it runs in the Redoing
			// state.
			Run(m_Manager.RedoAsync());
			Assert.Equal(UndoState.Redoing, m_SeenState);
			Assert.Equal(1, m_Value);

			m_Manager.Undo();
			Assert.Equal(0, m_Value);
		}

		[Fact]
		public void CapacityDropsOldestGroups() {
			// With capacity 2, "a" is dropped when "c" is recorded, so two undos (3 to 2, 2 to 1)
			// empty the undo history at value 1.
			m_Manager = new UndoManager(2);
			Set("a", 1);
			Set("b", 2);
			Set("c", 3);
			m_Manager.Undo();
			m_Manager.Undo();
			Assert.Equal(1, m_Value);
			Assert.False(m_Manager.CanUndo);

			// After the capacity drops to 1, a single Redo (to 2) leaves no redo history, and "b"
			// remains the only undo group.
			m_Manager.Capacity = 1;
			m_Manager.Redo();
			Assert.Equal(2, m_Value);
			Assert.False(m_Manager.CanRedo);

			// An empty group records nothing, so a full history keeps its oldest group.
			m_Manager.BeginGroup("empty");
			m_Manager.CommitGroup();
			Assert.Equal("b", m_Manager.GetUndoName());
		}

		[Fact]
		public void NotificationsReportStatesAbilitiesAndEachItem() {
			System.Collections.Generic.List<string> log
				= new System.Collections.Generic.List<string>();
			m_Manager.OnStateChanged += inState => log.Add("state " + inState);
			m_Manager.OnCanUndoChanged += inCan => log.Add("undo " + inCan);
			m_Manager.OnCanRedoChanged += inCan => log.Add("redo " + inCan);
			m_Manager.OnUndo += (inState, inName) => log.Add(inState + " " + inName);

			m_Manager.BeginGroup("group");
			m_Manager.RegisterUndo("item", () => Set("inverse", 0));
			m_Manager.CommitGroup();
			m_Manager.Undo();

			// Each item is reported before its group, and CanRedo turns true only after the state
			// is back to Doing.
			Assert.Equal(new[] {
				"undo True", "state Undoing", "undo False", "Undoing item", "Undoing group",
				"state Doing", "redo True"
			}, log);
		}

		[Fact]
		public void CanRedoChangedFollowsDroppedRestoredAndClearedRedoHistory() {
			System.Collections.Generic.List<bool> log
				= new System.Collections.Generic.List<bool>();
			m_Manager.OnCanRedoChanged += inCan => log.Add(inCan);
			Set("a", 1);
			m_Manager.Undo();
			m_Manager.BeginGroup("empty");
			m_Manager.CommitGroup();
			Set("b", 2);
			m_Manager.Undo();
			m_Manager.Clear();
			Set("c", 3);

			// Trace: undo "a" true; BeginGroup drops redo, false; the empty commit restores it,
			// true; Set "b" drops it, false; undo "b" true; Clear false; Set "c" adds nothing.
			Assert.Equal(new[] { true, false, true, false, true, false }, log);
		}

		[Fact]
		public void QueriesFollowOpenGroupsAndTheWorkingStack() {
			bool workingDuringUndo = false;
			Assert.Equal(UndoState.Doing, m_Manager.State);
			m_Manager.BeginGroup("g");
			// Checks that IsWorking is true while an undo action runs, even though no caller
			// opened a group.
			m_Manager.RegisterUndo("a", () => workingDuringUndo = m_Manager.IsWorking);
			m_Manager.RegisterUndo("b", () => {});
			Assert.True(m_Manager.IsWorking);
			Assert.False(m_Manager.CanUndo);
			Assert.Equal(2, m_Manager.WorkingActionCount());
			m_Manager.CommitGroup();

			Assert.False(m_Manager.IsWorking);
			Assert.True(m_Manager.CanUndo);
			Assert.Equal("g", m_Manager.GetUndoName());
			Assert.Equal(2, m_Manager.UndoActionCount());

			m_Manager.Undo();
			Assert.True(workingDuringUndo);
			Assert.False(m_Manager.CanUndo);
			Assert.False(m_Manager.CanRedo);
			Assert.Equal(0, m_Manager.RedoActionCount());
		}

		[Fact]
		public void ClearEmptiesBothHistories() {
			Set("a", 1);
			Set("b", 2);
			m_Manager.Undo();

			m_Manager.Clear();
			Assert.False(m_Manager.CanUndo);
			Assert.False(m_Manager.CanRedo);
			Assert.Null(m_Manager.GetUndoName());
			Assert.Null(m_Manager.GetRedoName());
		}

		[Fact]
		public void RefusalsThrow() {
			Assert.Throws<System.InvalidOperationException>(() => m_Manager.Undo());
			Assert.Throws<System.InvalidOperationException>(() => m_Manager.Redo());
			Assert.Throws<System.InvalidOperationException>(() => m_Manager.UndoAsync());
			Assert.Throws<System.InvalidOperationException>(() => m_Manager.RedoAsync());
			Assert.Throws<System.InvalidOperationException>(() => m_Manager.RegisterUndo("a", () => {}));
			Assert.Throws<System.InvalidOperationException>(() => m_Manager.CommitGroup());
			// The casts select between the Action and Func<IEnumerator> overloads of RegisterUndo.
			Assert.Throws<System.ArgumentNullException>(() => m_Manager.RegisterUndo("a", (System.Action)null));
			Assert.Throws<System.ArgumentNullException>(
				() => m_Manager.RegisterUndo("a", (System.Func<IEnumerator>)null));

			Set("a", 1);
			m_Manager.BeginGroup("open");
			// With a group open, Undo and Clear are refused even though history exists.
			Assert.Throws<System.InvalidOperationException>(() => m_Manager.Undo());
			Assert.Throws<System.InvalidOperationException>(() => m_Manager.Clear());
		}
	}
}
