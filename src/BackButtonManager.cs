/*
 * Keeps a stack of back actions, each tied to an owner object and to a number of presses that must
 * arrive within one second. A press, either Escape seen in Tick or a call to OnClick, takes the
 * top action off the stack while presses are counted. Enough presses run the action and drop it;
 * too few put it back on top. Only one action is pending at a time, and adding a new owner's
 * action puts a pending one back first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class BackButtonManager : ITickable {
    private class ActionModel {
        public readonly Action Action;
        public readonly int Count;
        public readonly object Obj;

        public ActionModel(Action action, int count, object obj) {
            Action = action;
            Count = count;
            Obj = obj;
        }
    }

    private readonly List<ActionModel> _actions = new List<ActionModel>();
    /// <summary>
    /// The action taken off the stack while its presses are counted; null when nothing is pending.
    /// </summary>
    ActionModel _currentAction;
    int _currentCountClicks;
    float _currentTimeot;

    [Inject] private readonly CoroutineManager _coroutineManager;

    Coroutine _currentCoroutine;

    public void AddAction(Action callback, object obj, int count = 1) {
        if(!HasAction(obj)) {
            StopCheckClickCoroutine();
            _actions.Add(new ActionModel(callback, count, obj));
        }
    }

    public bool HasAction(object obj) {
        // Only the top entry is checked, so an owner deeper in the stack can be added again.
        return _actions.Count > 0 && _actions.Last().Obj == obj;
    }

    public void RemoveAction(object obj) {
        // The last remaining entry is never removed here.
        if(_actions.Count > 1 && _actions.Last().Obj == obj) {
            _actions.RemoveAt(_actions.Count - 1);
        }
    }

    public void OnClick(object obj) {
        if(_actions.Count > 0) {
            if(_actions.Any(i => i.Obj == obj)) {
                // Every action stacked above the owner's entry runs and is popped, newest first,
                // until the owner's entry is on top.
                while(_actions.Last().Obj != obj) {
                    _actions.Last().Action.Invoke();
                    _actions.RemoveAt(_actions.Count - 1);
                }
            }

            if(_actions.Last().Obj == obj) {
                CkeckClick();
            }
        }
    }

    private void OnAction() {
        if (_currentAction != null) {
            _currentAction.Action();
            _currentAction = null;
            _currentCountClicks = 0;
        }
    }

    private void CkeckClick() {
        if (_actions.Count > 0 || _currentAction != null) {
            if (_currentAction == null) {
                _currentAction = _actions.Last();
                _actions.RemoveAt(_actions.Count - 1);
            }

            _currentCountClicks++;
            
            if (_currentCoroutine == null) {
                // A handle is kept only for a coroutine that will wait for more presses. A
                // single-press action needs no wait, and keeping its handle would make the next
                // press take the else branch.
                bool waits = _currentCountClicks < _currentAction.Count;
                Coroutine started = _coroutineManager.StartCoroutine(CheckClickCoroutine());
                if (waits) {
                    _currentCoroutine = started;
                }
            } else {
                // With Count 2, the first press starts the one-second wait, and a second press
                // within it stops the wait and runs the action.
                if (_currentCountClicks >= _currentAction.Count) {
                    StopCheckClickCoroutine(true);
                }
            }
        }
    }

    public void Tick() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            CkeckClick();
        }
    }

    protected virtual void StopCheckClickCoroutine(bool action = false) {
        if (_currentCoroutine != null) {
            _coroutineManager.StopCoroutine(_currentCoroutine);
            _currentCoroutine = null;
        }

        if(action) {
            OnAction();
        } else if (_currentAction != null) {
            // Cancelling without running puts the pending action back on top with its press count
            // reset.
            _actions.Add(_currentAction);
            _currentAction = null;
            _currentCountClicks = 0;
        }
    }

    protected virtual IEnumerator CheckClickCoroutine() {
        if (_currentCountClicks < _currentAction.Count) {
            yield return new WaitForSeconds(1);
            // After one second, too few presses return the action to the stack, and the next press
            // starts counting again.
            if (_currentCountClicks >= _currentAction.Count) {
                OnAction();
            } else {
                _actions.Add(_currentAction);
                _currentAction = null;
                _currentCountClicks = 0;
            }
        } else {
            OnAction();
        }

        _currentCoroutine = null;
    }
}
