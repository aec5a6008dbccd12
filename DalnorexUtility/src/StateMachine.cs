/*
 * Event-driven state machine. Links maps a (state, event) pair to candidate transitions, and
 * ProcessEvent takes the first one whose guard passes. A taken transition runs its action, exits
 * the old state, sets CurrentState, notifies listeners, and then enters the new state.
 */
using System;
using System.Collections.Generic;

namespace Dalnorex.Utility
{
	/// <summary>
	/// Defines a condition for a state transition
	/// </summary>
	public struct StateTransition
	{
		public readonly State Target;
		public delegate void TransitionAction();
		public readonly TransitionAction Action;

		public delegate bool TransitionGuard();
		public readonly TransitionGuard Guard;

		public StateTransition(State target, TransitionGuard guard = null, TransitionAction action = null)
		{
			Target = target;
			Guard = guard;
			Action = action;
		}
	}

	/// <summary>
	/// Defines a state in a state machine
	/// </summary>
	public class State
	{
		public string Name { get; private set; }
		public State(string name, StateAction enter = null, StateAction exit = null)
		{
			Name = name;
			_onEnter = enter;
			_onExit = exit;
		}

		public delegate void StateAction();

		private readonly StateAction _onEnter;
		private readonly StateAction _onExit;

		public void Enter()
		{
			if (_onEnter != null) _onEnter();
		}

		public void Exit()
		{
			if (_onExit != null) _onExit();
		}
	}

	public class StateMachine<TEventType>
	{
		/// <summary>
		/// Keyed by Pair, whose value equality lets a newly built key find an entry. State keeps
		/// reference equality, so the lookup needs the same State instance. Only subclasses can
		/// fill Links or set CurrentState.
		/// </summary>
		protected Dictionary<Pair<State, TEventType>, StateTransition[]> Links;

		public State CurrentState { get; protected set; }
		public StateMachine()
		{
			Links = new Dictionary<Pair<State, TEventType>, StateTransition[]>();
		}

		/// <summary>
		/// CurrentState starts as null, and Pair accepts a null element, so entries keyed with a
		/// null state act as the starting transitions.
		/// </summary>
		public void ProcessEvent(TEventType evt)
		{
			StateTransition[] ret;
			if (!Links.TryGetValue(new Pair<State, TEventType>(CurrentState, evt), out ret))
				return;
			// With no entry, or no passing guard, the state does not change; when several guards
			// pass, array order decides.
			foreach (var transition in ret)
			{
				if (transition.Guard == null || transition.Guard())
				{
					if (transition.Action != null) transition.Action();
					// Exit is skipped while there is no current state.
					if (CurrentState != null) CurrentState.Exit();
					CurrentState = transition.Target;
					// Listeners see CurrentState already set to the target, before its Enter runs.
					RaiseTransitionEvent(transition);
					CurrentState.Enter();
					return;
				}
			}
		}

		public event Action<StateTransition> TransitionListeners;

		public void RaiseTransitionEvent(StateTransition transition)
		{
			if (TransitionListeners != null)
			{
				TransitionListeners(transition);
			}
		}

	}

}
