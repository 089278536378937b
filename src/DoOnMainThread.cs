using System;
using System.Collections.Generic;

namespace Evvezo.Utils {
	/// <summary>
	/// Runs actions queued from any thread in its Update, on the main thread.
	/// </summary>
	public class DoOnMainThread : SingletonMono<DoOnMainThread> {
		readonly List<Action> queue = new List<Action> ();

		public void QueueOnMainThread (Action action) {
			lock (queue) {
				queue.Add (action);
			}
		}

		void Update () {
			Action[] actions;
			lock (queue) {
				actions = queue.ToArray ();
				queue.Clear ();
			}
			foreach (Action action in actions) {
				action ();
			}
		}
	}
}
