/*
 * Wraps a delegate that returns a coroutine as a one-action undo item, so the coroutine can be
 * drained at once or handed to a caller that steps it over frames.
 */
using System.Collections;

namespace RuntimeUndo {
	internal sealed class UndoAsyncAction : IUndoItem {
		public string Name { get; private set; }
		public System.Func<IEnumerator> Action { get; private set; }

		public UndoAsyncAction(System.Func<IEnumerator> inAction, string inName) {
			if(inAction == null) {
				throw new System.ArgumentNullException("inAction");
			}

			Action = inAction;
			Name = inName;
		}

		void IUndoItem.Invoke(IUndoManager inManager) {
			IEnumerator enumerator = Action();
			// A null coroutine runs nothing, yet the manager is still notified of the item.
			if(enumerator != null) {
				RunEnumerator(enumerator);
			}
			inManager.OnInvokeItem(this);
		}

		IEnumerator IUndoItem.InvokeAsync(IUndoManager inManager) {
			yield return Action();
			inManager.OnInvokeItem(this);
		}

		string IUndoItem.Name() {
			return Name;
		}

		int IUndoItem.ActionCount() {
			return 1;
		}

		/// <summary>
		/// Runs the enumerator to its end in one call, descending depth-first into yielded
		/// enumerators and ignoring any other yielded value.
		/// </summary>
		private static void RunEnumerator(IEnumerator inEnumerator) {
			while(inEnumerator.MoveNext()) {
				IEnumerator enumerator = inEnumerator.Current as IEnumerator;
				if(enumerator != null) {
					RunEnumerator(enumerator);
				}
			}
		}
	}
}
