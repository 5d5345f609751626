/*
 * Holds a private EditorCoroutine type that pairs an enumerator to run with a predicate reporting
 * when it is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public static class GA_ContinuationManager
{
	private class EditorCoroutine
	{
		public IEnumerator Routine { get; private set; }
		public Func<bool> Done { get; private set; }
		public Action ContinueWith { get; private set; }

		public EditorCoroutine(IEnumerator routine, Func<bool> done)
		{
			Routine = routine;
			Done = done;
		}
	}
}
