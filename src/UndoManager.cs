using System.Collections;

/// <summary>
/// Provides functionality to undo and redo actions as well as grouping multiple actions together.
/// </summary>
namespace RuntimeUndo {
	/// <summary>
	/// Different states the undo stack can be in.
	/// </summary>
	public enum UndoState {
		/// <summary>
		/// A normal state. Neither undoing nor redoing.
		/// </summary>
		Doing,

		/// <summary>
		/// In the process of running undo.
		/// </summary>
		Undoing,

		/// <summary>
		/// In the process of running redo.
		/// </summary>
		Redoing
	}

	/// <summary>
	/// The Undo Manager is responsible for tracking and storing undo/redo actions.
	/// </summary>
	public sealed class UndoManager : IUndoManager {
		/// <summary>
		/// Delegate called when the undo manager's state changes.
		/// </summary>
		/// <param name="inState">The current state.</param>
		public delegate void StateChangeDelegate(UndoState inState);

		/// <summary>
		/// Delegate called when whether or not we can undo/redo changes.
		/// </summary>
		/// <param name="inCanState">True if this state means we can undo or redo, respectively.</param>
		public delegate void CanChangeDelegate(bool inCanState);

		/// <summary>
		/// Delegate called when an action is undone or redone.
		/// </summary>
		/// <param name="inState">The state the action is undone or redone in.</param>
		/// <param name="inName">The name of the action undone or redone.</param>
		public delegate void UndoDelegate(UndoState inState, string inName);

		/// <summary>
		/// Undo groups go on m_UndoStack; reverting them records inverse groups on m_RedoStack, and
		/// vice versa.
		/// </summary>
		private UndoStack m_UndoStack;
		private UndoStack m_RedoStack;
		/// <summary>
		/// Holds the previous redo history while a top-level group is open, so an empty group can
		/// restore it.
		/// </summary>
		private UndoStack m_RedoStackCache;

		private UndoState m_State;

		/// <summary>
		/// The current state of the undo stack.
		/// </summary>
		public UndoState State {
			get { return m_State; }
			// CanUndo and CanRedo depend on State, so their old values are captured before the
			// change to raise only real transitions.
			private set {
				if(m_State != value) {
					bool oldUndo = CanUndo;
					bool oldRedo = CanRedo;
					m_State = value;

					if(OnStateChanged != null) {
						OnStateChanged(m_State);
					}

					if(oldUndo != CanUndo && OnCanUndoChanged != null) {
						OnCanUndoChanged(CanUndo);
					}

					if(oldRedo != CanRedo && OnCanRedoChanged != null) {
						OnCanRedoChanged(CanRedo);
					}
				}
			}
		}

		/// <summary>
		/// Denotes whether or not the stack is in the middle of undoing, redoing, or being composited.
		/// </summary>
		public bool IsWorking {
			// During undo, actions register into the redo stack, so this reports that stack's open
			// groups instead.
			get { return WorkingStack().IsWorking; }
		}

		/// <summary>
		/// Denotes whether or not we can undo anything currently.
		/// </summary>
		public bool CanUndo {
			// Undo is blocked while undoing or redoing and while a group is still open.
			get { return m_UndoStack.CanUndo && State == UndoState.Doing; }
		}

		/// <summary>
		/// Denotes whether or not we can redo anything currently.
		/// </summary>
		public bool CanRedo {
			get { return m_RedoStack.CanUndo && State == UndoState.Doing; }
		}

		/// <summary>
		/// The number of undo actions to store.
		/// </summary>
		public int Capacity {
			get { return m_UndoStack.Capacity; }
			// Both stacks share one capacity; shrinking trims their oldest entries.
			set {
				if(m_UndoStack.Capacity != value) {
					m_UndoStack.Capacity = value;
					m_RedoStack.Capacity = value;
				}
			}
		}

		/// <summary>
		/// Called when the undo manager's state changes.
		/// </summary>
		public event StateChangeDelegate OnStateChanged;

		/// <summary>
		/// Called when the ability to undo something changes.
		/// </summary>
		public event CanChangeDelegate OnCanUndoChanged;

		/// <summary>
		/// Called when the ability to redo something changes.
		/// </summary>
		public event CanChangeDelegate OnCanRedoChanged;

		/// <summary>
		/// Called when an action is undone or redone.
		/// </summary>
		public event UndoDelegate OnUndo;

		/// <summary>
		/// Construct an empty undo manager with unlimited storage.
		/// </summary>
		public UndoManager() {
			// Capacity 0 means no limit on stored groups.
			m_UndoStack = new UndoStack(0);
			m_UndoStack.OnCanUndoChanged += OnCanUndoStackChanged;
			m_RedoStack = new UndoStack(0);
			m_RedoStack.OnCanUndoChanged += OnCanRedoStackChanged;
		}

		/// <summary>
		/// Construct an empty undo manager with a mximum amount of stored undo levels.
		/// </summary>
		/// <param name="inCapacity">The maximum amount of stored undo levels. 0 for unlimited.</param>
		public UndoManager(int inCapacity) {
			m_UndoStack = new UndoStack(inCapacity);
			m_UndoStack.OnCanUndoChanged += OnCanUndoStackChanged;
			m_RedoStack = new UndoStack(inCapacity);
			m_RedoStack.OnCanUndoChanged += OnCanRedoStackChanged;
		}

		/// <summary>
		/// Invokes the top undo action.
		/// </summary>
		public void Undo() {
			if(!CanUndo) {
				throw new System.InvalidOperationException("Cannot undo.");
			}

			UndoStack(UndoState.Undoing, m_UndoStack, m_RedoStack);
		}

		/// <summary>
		/// Invokes the top undo action asynchronously.
		/// </summary>
		/// <returns>An enumerator to be run over several frames.</returns>
		public IEnumerator UndoAsync() {
			if(!CanUndo) {
				throw new System.InvalidOperationException("Cannot undo.");
			}

			return UndoStackAsync(UndoState.Undoing, m_UndoStack, m_RedoStack);
		}

		/// <summary>
		/// Invokes the top redo action.
		/// </summary>
		public void Redo() {
			if(!CanRedo) {
				throw new System.InvalidOperationException("Cannot redo.");
			}

			UndoStack(UndoState.Redoing, m_RedoStack, m_UndoStack);
		}

		/// <summary>
		/// Invokes the top redo action asynchronously.
		/// </summary>
		/// <returns>An enumerator to be run over several frames.</returns>
		public IEnumerator RedoAsync() {
			if(!CanRedo) {
				throw new System.InvalidOperationException("Cannot redo.");
			}

			return UndoStackAsync(UndoState.Redoing, m_RedoStack, m_UndoStack);
		}

		/// <summary>
		/// Returns the top undo action's count.
		/// </summary>
		public int UndoActionCount() {
			return m_UndoStack.GetActionCount();
		}

		/// <summary>
		/// Returns the top redo action's count.
		/// </summary>
		public int RedoActionCount() {
			return m_RedoStack.GetActionCount();
		}

		/// <summary>
		/// Returns the current working undo action's count.
		/// </summary>
		public int WorkingActionCount() {
			return WorkingStack().GetActionCount();
		}

		/// <summary>
		/// The inverse group is opened on the other stack before invoking, so actions registered
		/// while undoing are captured as one redo step with the same name.
		/// </summary>
		private void UndoStack(UndoState inState, UndoStack inStack, UndoStack inOtherStack) {
			State = inState;

			// Peek is non-null here because callers check CanUndo or CanRedo first.
			UndoGroup group = new UndoGroup(inStack.Peek().GetTopName());
			inOtherStack.BeginGroup(group);
			inStack.PopAndInvoke(this);
			inOtherStack.CommitGroup();

			State = UndoState.Doing;
		}

		/// <summary>
		/// State stays Undoing or Redoing until the caller finishes enumerating; CanUndo and
		/// CanRedo stay false meanwhile.
		/// </summary>
		private IEnumerator UndoStackAsync(UndoState inState, UndoStack inStack, UndoStack inOtherStack) {
			State = inState;

			UndoGroup group = new UndoGroup(inStack.Peek().GetTopName());
			inOtherStack.BeginGroup(group);
			// Callers with a plain runner must drive nested enumerators, since this yields the
			// inner enumerator itself.
			yield return inStack.PopAndInvokeAsync(this);
			inOtherStack.CommitGroup();

			State = UndoState.Doing;
		}

		/// <summary>
		/// Begins a new undo group.
		/// </summary>
		/// <param name="inName">The name of this group.</param>
		public void BeginGroup(string inName) {
			// During undo this is the redo stack, so groups begun by undo actions nest inside the
			// inverse group.
			UndoStack stack = WorkingStack();

			// Any new top-level edit discards redo history, but it is set aside until commit
			// decides whether the group held anything.
			if(State == UndoState.Doing && !stack.IsWorking) {
				bool oldRedo = CanRedo;
				m_RedoStackCache = m_RedoStack;
				m_RedoStack = new UndoStack(m_RedoStack.Capacity);
				m_RedoStack.OnCanUndoChanged += OnCanRedoStackChanged;
				if(oldRedo) {
					OnCanRedoStackChanged(false);
				}
			}

			stack.BeginGroup(new UndoGroup(inName));
		}

		/// <summary>
		/// Commits a group.
		/// </summary>
		public void CommitGroup() {
			UndoStack stack = WorkingStack();
			bool result = stack.CommitGroup();

			if(State == UndoState.Doing && !stack.IsWorking) {
				// An empty group recorded no change, so the old redo history is put back.
				if(!result) {
					m_RedoStack = m_RedoStackCache;
					if(CanRedo) {
						OnCanRedoStackChanged(true);
					}
				}
				m_RedoStackCache = null;
			}
		}

		/// <summary>
		/// Registers an action to be undone.
		/// </summary>
		/// <param name="inName">The name of the action.</param>
		/// <param name="inAction">The function that undos the action.</param>
		public void RegisterUndo(string inName, System.Action inAction) {
			// Throws unless a group is open on the working stack.
			WorkingStack().RegisterUndo(new UndoAction(inAction, inName));
		}

		/// <summary>
		/// Registers an asynchronous action to be undone.
		/// </summary>
		/// <param name="inName">The name of the action.</param>
		/// <param name="inAction">The function that undos the action.</param>
		public void RegisterUndo(string inName, System.Func<IEnumerator> inAction) {
			WorkingStack().RegisterUndo(new UndoAsyncAction(inAction, inName));
		}

		/// <summary>
		/// Clears all undo/redo actions.
		/// </summary>
		public void Clear() {
			// Clearing mid-group would drop open groups that a later CommitGroup expects.
			if(State != UndoState.Doing || m_UndoStack.IsWorking || m_RedoStack.IsWorking) {
				throw new System.InvalidOperationException("Cannot clear while undoing, redoing, or working.");
			}

			m_UndoStack.Clear();
			m_RedoStack.Clear();
			m_RedoStackCache = null;
		}

		private UndoStack WorkingStack() {
			// Redoing registers into the undo stack, the same as normal editing.
			return State == UndoState.Undoing ? m_RedoStack : m_UndoStack;
		}

		/// <summary>
		/// Called for every item and group invoked, so one undo can raise OnUndo several times.
		/// </summary>
		void IUndoManager.OnInvokeItem(IUndoItem inItem) {
			if(OnUndo != null) {
				OnUndo(State, inItem.Name());
			}
		}

		/// <summary>
		/// Stack notifications during undo or redo are suppressed; the State setter reports the net
		/// change when State returns to Doing.
		/// </summary>
		private void OnCanUndoStackChanged(bool inCanUndo) {
			if(m_State == UndoState.Doing && OnCanUndoChanged != null) {
				OnCanUndoChanged(CanUndo);
			}
		}

		private void OnCanRedoStackChanged(bool inCanRedo) {
			if(m_State == UndoState.Doing && OnCanRedoChanged != null) {
				OnCanRedoChanged(CanRedo);
			}
		}

		/// <summary>
		/// Returns the name of the undo action.
		/// </summary>
		public string GetUndoName() {
			return m_UndoStack.GetTopName();
		}

		/// <summary>
		/// Returns the name of the redo action.
		/// </summary>
		public string GetRedoName() {
			return m_RedoStack.GetTopName();
		}
	}
}
