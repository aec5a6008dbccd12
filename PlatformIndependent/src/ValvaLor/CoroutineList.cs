/*
 * Runs a group of coroutine factories on a host MonoBehaviour. All of them start in the same
 * frame, and the run finishes once the number of ended routines reaches the list size. RunAndThen
 * then calls a callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ValvaLor
{
	/// <summary>
	/// Simple coroutines that lets you execute a series of coroutines
	/// </summary>
	public class CoroutineList
	{
		private MonoBehaviour _container;
		private List<RoutineDelegate> _routines;

		public CoroutineList(MonoBehaviour parent)
		{
			this._container = parent;
			this._routines = new List<RoutineDelegate>();
		}

		public void Add(RoutineDelegate routine)
		{
			this._routines.Add(routine);
		}

		public void Clear()
		{
			this._routines.Clear();
		}

		public Coroutine Run()
		{
			return this._container.StartCoroutine(this.RunList());
		}

		public Coroutine RunAndThen(System.Action fn)
		{
			return this._container.StartCoroutine(this.RunRoutineAndThen(this.RunList(), fn));
		}

		private IEnumerator RunRoutineAndThen(IEnumerator routine, System.Action fn)
		{
			// Yielding the started coroutine suspends this one until the nested routine completes,
			// so fn runs only afterward.
			yield return this._container.StartCoroutine(routine);
			fn();
		}

		private IEnumerator RunList()
		{
			int counter = 0;

			foreach (RoutineDelegate routine in this._routines)
			{
				this._container.StartCoroutine(this.RunRoutineAndThen(routine(), () =>
					{
						counter++;
					}));
			}

			// Each wrapper bumps counter when its routine ends; with an empty list the loop is
			// skipped and the run ends at once.
			while (counter < this._routines.Count)
			{
				yield return null;
			}
		}

		public delegate IEnumerator RoutineDelegate();
	}
}
