/*
 * Bundles undo items, nested groups included, into one unit that runs them newest first and takes
 * its name and action count from them.
 */
using System.Collections;

namespace RuntimeUndo {
	internal sealed class UndoGroup : IUndoItem {
		public string Name { get; private set; }

		public int Count {
			get { return m_Stack.Count; }
		}

		/// <summary>
		/// Enumerating a Stack starts from the last pushed item, so registrations A then B run as B
		/// then A.
		/// </summary>
		private System.Collections.Generic.Stack<IUndoItem> m_Stack
			= new System.Collections.Generic.Stack<IUndoItem>();

		public UndoGroup(string inName) {
			Name = inName;
		}

		public void Push(IUndoItem inItem) {
			m_Stack.Push(inItem);
		}

		public void Pop() {
			m_Stack.Pop();
		}

		/// <summary>
		/// The group reports itself only after every item has reported, so listeners see the inner
		/// names first.
		/// </summary>
		public void Invoke(IUndoManager inManager) {
			foreach(IUndoItem item in m_Stack) {
				item.Invoke(inManager);
			}
			inManager.OnInvokeItem(this);
		}

		public IEnumerator InvokeAsync(IUndoManager inManager) {
			foreach(IUndoItem item in m_Stack) {
				yield return item.InvokeAsync(inManager);
			}
			inManager.OnInvokeItem(this);
		}

		void IUndoItem.Invoke(IUndoManager inManager) {
			Invoke(inManager);
		}

		IEnumerator IUndoItem.InvokeAsync(IUndoManager inManager) {
			return InvokeAsync(inManager);
		}

		string IUndoItem.Name() {
			return Name;
		}

		public string GetTopName() {
			// An unnamed group takes the first non-empty name among its items, newest first,
			// searching nested groups; if none is found, its own name is returned.
			if(string.IsNullOrEmpty(Name) && m_Stack.Count > 0) {
				foreach(IUndoItem item in m_Stack) {
					string name = null;

					UndoGroup group = item as UndoGroup;
					if(group != null) {
						name = group.GetTopName();
					} else {
						name = item.Name();
					}

					if(!string.IsNullOrEmpty(name)) {
						return name;
					}
				}
			}

			return Name;
		}

		int IUndoItem.ActionCount() {
			return GetActionCount();
		}

		public int GetActionCount() {
			int actionCount = 0;
			// Nested groups add their items' counts rather than one each, so only leaf actions are
			// counted.
			foreach(IUndoItem item in m_Stack) {
				actionCount += item.ActionCount();
			}
			return actionCount;
		}
	}
}
