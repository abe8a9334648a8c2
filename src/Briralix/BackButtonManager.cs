/*
 * Keeps a stack of back actions, each keyed by an owner object, and runs the top one when Escape
 * is pressed or OnClick targets its owner. An action may need several presses; they are counted in
 * a one-second window run as a coroutine on the injected CoroutineManager. While presses are being
 * counted, the action is held outside the stack. If the window lapses or a new action is added, it
 * goes back on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Briralix
{
	public class BackButtonManager : ITickable
	{
		[Inject] private readonly CoroutineManager _coroutineManager;

		private readonly List<ActionModel> _actions = new List<ActionModel>();
		private ActionModel _currentAction;
		private int _currentCountClicks;
		private float _currentTimeot;
		private Coroutine _currentCoroutine;

		/// <summary>
		/// An owner already on top is not added twice. Stopping the window first puts any held
		/// action back, so the new entry lands above it.
		/// </summary>
		public void AddAction(Action callback, object obj, int count = 1)
		{
			if (HasAction(obj))
				return;
			StopCheckClickCoroutine();
			_actions.Add(new ActionModel(callback, count, obj));
		}

		public bool HasAction(object obj)
		{
			// Only the top entry is checked, so an owner lower in the stack returns false.
			return _actions.Count > 0 && _actions.Last().Obj == obj;
		}
		
		public bool ContainsAction(object obj)
		{
			return _actions.Count > 0 && _actions.Any(i => i.Obj == obj);
		}

		public void RemoveAction(object obj)
		{
			// The bottom entry is never removed, and an owner that is not on top is ignored.
			if (_actions.Count > 1 && _actions.Last().Obj == obj)
			{
				_actions.RemoveAt(_actions.Count - 1);
			}
		}

		public void OnClick(object obj)
		{
			if (_actions.Count <=0) 
				return;
			// Every action stacked above the clicked owner is run and dropped, top first, before
			// the owner's own press is counted.
			if (_actions.Any(i => i.Obj == obj))
			{
				while (_actions.Last().Obj != obj)
				{
					_actions.Last().Action.Invoke();
					_actions.RemoveAt(_actions.Count - 1);
				}
			}

			if (_actions.Last().Obj == obj)
			{
				CkeckClick();
			}
		}

		private void OnAction()
		{
			if (_currentAction != null)
			{
				_currentAction.Action.Invoke();
				_currentAction = null;
				_currentCountClicks = 0;
			}
		}

		private void CkeckClick()
		{
			if (_actions.Count <= 0 && _currentAction == null)
				return;
			// The first press of a series takes the top action off the stack and holds it.
			if (_currentAction == null)
			{
				_currentAction = _actions.Last();
				_actions.RemoveAt(_actions.Count - 1);
			}
			_currentCountClicks++;
			
			if (_currentCoroutine == null)
			{
				// With Count 1 the coroutine's first step runs at once and invokes the action
				// before this call returns.
				var coroutine = _coroutineManager.StartCoroutine(CheckClickCoroutine());
				// A coroutine that already finished synchronously has cleared the current action.
				if (_currentAction != null)
				{
					_currentCoroutine = coroutine;
				}
			}
			else if (_currentCountClicks >= _currentAction.Count)
			{
				StopCheckClickCoroutine(true);
			}
		}

		public void Tick()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				CkeckClick();
			}
		}

		/// <summary>
		/// With action false, any held action returns to the top of the stack and the press count
		/// resets.
		/// </summary>
		protected virtual void StopCheckClickCoroutine(bool action = false)
		{
			if (_currentCoroutine != null)
			{
				_coroutineManager.StopCoroutine(_currentCoroutine);
				_currentCoroutine = null;
			}

			if (action)
			{
				OnAction();
				return;
			}

			if (_currentAction != null)
			{
				_actions.Add(_currentAction);
				_currentAction = null;
				_currentCountClicks = 0;
			}
		}

		protected virtual IEnumerator CheckClickCoroutine()
		{
			// After one second, a count still below Count puts the action back unrun.
			if (_currentCountClicks < _currentAction.Count)
			{
				yield return new WaitForSeconds(1);
				if (_currentCountClicks >= _currentAction.Count)
				{
					OnAction();
				}
				else
				{
					_actions.Add(_currentAction);
					_currentAction = null;
					_currentCountClicks = 0;
				}
			}
			else
			{
				OnAction();
			}

			_currentCoroutine = null;
		}

		private class ActionModel
		{
			public readonly Action Action;
			public readonly int Count;
			public readonly object Obj;

			public ActionModel(Action action, int count, object obj)
			{
				Action = action;
				Count = count;
				Obj = obj;
			}
		}
	}
}
