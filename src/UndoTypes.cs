/*
 * Item contract shared by actions and groups, plus the callback each invoked item uses to report
 * itself.
 */
using System.Collections;

namespace RuntimeUndo {
	internal interface IUndoItem {
		string Name();
		void Invoke(IUndoManager inManager);
		IEnumerator InvokeAsync(IUndoManager inManager);
		int ActionCount();
	}

	internal interface IUndoManager {
		void OnInvokeItem(IUndoItem inItem);
	}
}
