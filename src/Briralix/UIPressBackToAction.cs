/*
 * Runs a subclass action after a set number of presses of the Escape key, and of the attached
 * button when _clickAction is set, within _timeout seconds of the first press. The first press
 * starts a coroutine on the injected CoroutineManager, which counts presses made before the
 * timeout and then either runs OnClick or resets the count.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix
{
    [RequireComponent(typeof(Button))]
    public abstract class UIPressBackToAction : MonoBehaviour
    {
        [SerializeField] protected Button _button;
        [SerializeField] protected bool  _clickAction = true;
        [SerializeField] protected int   _countClickToAction = 1;
        [SerializeField] protected float _timeout = 1;

        [Inject] protected readonly CoroutineManager _coroutineManager;

        private int _currentCountClicks = 0;
        private float _currentTimeot = 0;
        private Coroutine _currentCoroutine;

        protected abstract void OnClick();

        protected virtual void Awake()
        {
            // The button is wired once in Awake, so changing _clickAction later has no effect.
            if(_clickAction)
                _button.onClick.AddListener(CheckClick);
        }

        protected virtual void Update()
        {
            // обработка нажатия кнопки возврата назад, в браузере реагируем на Esc, на андроиде на back
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CheckClick();
            }
        }

        protected virtual IEnumerator CheckClickCoroutine()
        {
            // With the default count of 1 the first press already meets it and OnClick runs at
            // once; with 2, a second press within _timeout seconds triggers it when the wait ends.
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
                OnClick();
            }

            // Cleared so the next press can start a new window; the count is reset as well.
            _currentCountClicks = 0;
            _currentCoroutine = null;
        }

        protected virtual void CheckClick()
        {
            _currentCountClicks++;

            // Presses made while a coroutine is running only add to the count.
            if (_currentCoroutine == null)
            {
                _currentCoroutine = _coroutineManager.StartCoroutine(CheckClickCoroutine());
            }
        }
    }
}
