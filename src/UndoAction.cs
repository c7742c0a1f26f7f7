/*
 * Wraps a plain delegate as a single-action undo item that runs the delegate and then reports
 * itself to the manager.
 */
using System.Collections;

namespace RuntimeUndo {
	internal sealed class UndoAction : IUndoItem {
		public string Name { get; private set; }
		public System.Action Action { get; private set; }

		public UndoAction(System.Action inAction, string inName) {
			if(inAction == null) {
				throw new System.ArgumentNullException("inAction");
			}

			Action = inAction;
			Name = inName;
		}

		void IUndoItem.Invoke(IUndoManager inManager) {
			Action();
			inManager.OnInvokeItem(this);
		}

		/// <summary>
		/// All the work happens on the first MoveNext; nothing runs when this is merely called.
		/// </summary>
		IEnumerator IUndoItem.InvokeAsync(IUndoManager inManager) {
			Action();
			inManager.OnInvokeItem(this);
			yield break;
		}

		string IUndoItem.Name() {
			return Name;
		}

		int IUndoItem.ActionCount() {
			return 1;
		}
	}
}
