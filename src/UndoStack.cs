/*
 * Holds the history of undo groups for one direction plus a stack of groups still open for
 * recording. The outermost BeginGroup appends its group to the history at once, RegisterUndo fills
 * the innermost open group, and CommitGroup closes it, removing an empty outermost group or the
 * oldest entry when over capacity. The Capacity setter and the begin, commit, pop and clear calls
 * raise OnCanUndoChanged only when CanUndo flips.
 */
using System.Collections;

namespace RuntimeUndo {
	internal sealed class UndoStack {
		public bool CanUndo {
			// Undo is blocked while any group is open, since the newest entry may still be
			// unfinished.
			get { return m_Stack.Count != 0 && m_WorkingGroups.Count == 0; }
		}

		public bool IsWorking {
			get { return m_WorkingGroups.Count != 0; }
		}

		public event UndoManager.CanChangeDelegate OnCanUndoChanged;

		private int m_Capacity;

		public int Capacity {
			get { return m_Capacity; }
			set {
				if(m_Capacity != value) {
					bool oldCanUndo = CanUndo;
					m_Capacity = value;

					// Zero or less means unlimited; otherwise the oldest entries are dropped, so 5
					// entries at capacity 3 lose the first 2.
					if(m_Capacity > 0 && m_Capacity < m_Stack.Count) {
						m_Stack.RemoveRange(0, m_Stack.Count - m_Capacity);
					}

					if(CanUndo != oldCanUndo && OnCanUndoChanged != null) {
						OnCanUndoChanged(CanUndo);
					}
				}
			}
		}

		private System.Collections.Generic.List<UndoGroup> m_Stack
			= new System.Collections.Generic.List<UndoGroup>();

		private System.Collections.Generic.Stack<UndoGroup> m_WorkingGroups
			= new System.Collections.Generic.Stack<UndoGroup>();

		public UndoStack(int inCapacity) {
			Capacity = inCapacity;
		}

		public void RegisterUndo(IUndoItem inItem) {
			if(m_WorkingGroups.Count == 0) {
				throw new System.InvalidOperationException(
					"No working group. Must begin a new undo group.");
			}

			m_WorkingGroups.Peek().Push(inItem);
		}

		public void BeginGroup(UndoGroup inGroup) {
			bool oldCanUndo = CanUndo;
			// Nested groups go into their parent rather than into the history, and every new group
			// becomes the innermost open one.
			if(m_WorkingGroups.Count == 0) {
				m_Stack.Add(inGroup);
			} else {
				m_WorkingGroups.Peek().Push(inGroup);
			}
			m_WorkingGroups.Push(inGroup);

			if(oldCanUndo != CanUndo && OnCanUndoChanged != null) {
				OnCanUndoChanged(CanUndo);
			}
		}

		public bool CommitGroup() {
			if(m_WorkingGroups.Count == 0) {
				throw new System.InvalidOperationException(
					"No matching begin group called.");
			}

			bool result = true;
			bool oldCanUndo = CanUndo;

			UndoGroup group = m_WorkingGroups.Pop();

			// Action counts include nested groups, so a parent holding only empty subgroups counts
			// as empty.
			if(m_WorkingGroups.Count == 0 && group.GetActionCount() == 0) {
				result = false;
				m_Stack.RemoveAt(m_Stack.Count - 1);
			} else if(m_WorkingGroups.Count == 0 && m_Capacity > 0 && m_Stack.Count > m_Capacity) {
				// When full, the oldest group is evicted once the new one holds a change, so an empty
				// group loses nothing.
				m_Stack.RemoveAt(0);
			}

			if(oldCanUndo != CanUndo && OnCanUndoChanged != null) {
				OnCanUndoChanged(CanUndo);
			}

			return result;
		}

		public void PopAndInvoke(IUndoManager inManager) {
			if(m_WorkingGroups.Count != 0) {
				throw new System.InvalidOperationException(
					"Working group still left open. "
					+ "Must close working groups before invoking undo.");
			}

			bool oldCanUndo = CanUndo;

			// On an empty history the index is -1 and the list indexer throws.
			int index = m_Stack.Count - 1;
			UndoGroup group = m_Stack[index];
			m_Stack.RemoveAt(index);
			group.Invoke(inManager);

			if(oldCanUndo != CanUndo && OnCanUndoChanged != null) {
				OnCanUndoChanged(CanUndo);
			}
		}

		public IEnumerator PopAndInvokeAsync(IUndoManager inManager) {
			// Because this is an iterator, this check and the pop run only on the first MoveNext,
			// not when the method is called.
			if(m_WorkingGroups.Count != 0) {
				throw new System.InvalidOperationException(
					"Working group still left open. "
					+ "Must close working groups before invoking undo.");
			}

			bool oldCanUndo = CanUndo;

			int index = m_Stack.Count - 1;
			UndoGroup group = m_Stack[index];
			m_Stack.RemoveAt(index);
			yield return group.InvokeAsync(inManager);

			if(oldCanUndo != CanUndo && OnCanUndoChanged != null) {
				OnCanUndoChanged(CanUndo);
			}
		}

		public UndoGroup Peek() {
			if(m_Stack.Count > 0) {
				return m_Stack[m_Stack.Count - 1];
			}
			return null;
		}

		public void Clear() {
			bool oldCanUndo = CanUndo;
			m_Stack.Clear();
			// Open groups are discarded too, so a later CommitGroup without a new BeginGroup
			// throws.
			m_WorkingGroups.Clear();
			if(oldCanUndo != CanUndo && OnCanUndoChanged != null) {
				OnCanUndoChanged(CanUndo);
			}
		}

		/// <summary>
		/// Name and action count here describe only the newest entry, which may still be an open
		/// group.
		/// </summary>
		public string GetTopName() {
			if(m_Stack.Count > 0) {
				return m_Stack[m_Stack.Count - 1].GetTopName();
			}
			return null;
		}

		public int GetActionCount() {
			if(m_Stack.Count > 0) {
				return m_Stack[m_Stack.Count - 1].GetActionCount();
			}
			return 0;
		}
	}
}
