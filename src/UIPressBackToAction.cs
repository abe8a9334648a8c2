/*
 * Base for actions triggered by a button or the Escape key after a set number of presses. Each
 * press increments a counter, and the first press starts a coroutine. When one press is enough,
 * the coroutine fires OnClick at once. Otherwise it waits _timeout seconds and fires only if
 * enough presses arrived in that window. The counter and the coroutine handle are then cleared for
 * the next sequence.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[RequireComponent(typeof(Button))]
public abstract class UIPressBackToAction : MonoBehaviour
{
    [SerializeField]
    protected Button _button;

	[SerializeField]
	protected bool _clickAction = true;

    [SerializeField]
    protected int _countClickToAction = 1;

    [SerializeField]
    protected float _timeout = 1f;

    [Inject]
    protected readonly CoroutineManager _coroutineManager;

    private int _currentCountClicks;

    private float _currentTimeot;

    private Coroutine _currentCoroutine;

    protected abstract void OnClick();

    protected virtual void Awake()
    {
	    if (_clickAction)
	    {
		    // Button clicks count only when _clickAction is set; Escape is counted in Update
		    // regardless.
		    _button.onClick.AddListener(CkeckClick);
		}
    }

    protected virtual void Update()
    {
	    // In Unity, Escape also reports the Android back key.
	    if (Input.GetKeyDown(KeyCode.Escape))
	    {
		    CkeckClick();
		}
    }

    protected virtual IEnumerator CheckClickCoroutine()
    {
        // Example: with _countClickToAction 2 and _timeout 1, two presses within a second fire
        // OnClick when that second ends, not at the second press; a single press only resets the
        // count.
        if (_currentCountClicks < _countClickToAction)
        {
            yield return new WaitForSeconds(_timeout);
            if (_currentCountClicks >= _countClickToAction)
            {
                OnClick();
            }
            else
            {
                _currentCountClicks = 0;
            }
        }
        else
        {
            // The count is reset below, so later presses start counting from zero.
            OnClick();
        }

        _currentCountClicks = 0;
        _currentCoroutine = null;
    }

    protected virtual void CkeckClick()
    {
        _currentCountClicks += 1;

        // Presses while the coroutine waits only raise the counter.
        if (_currentCoroutine == null)
        {
            _currentCoroutine = _coroutineManager.StartCoroutine(CheckClickCoroutine());
        }
    }
}
