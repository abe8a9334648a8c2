/*
 * Base tab button: SetAction adds a click listener that plays the button sound and then runs the
 * callback. Activate and Deactivate play every active tweener with the new status and then notify
 * onStatusChanged if it is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public partial class UIMainTabButton : MonoBehaviour
    {
        [SerializeField] Button _button;
        [SerializeField] IUITweener[] _activeTweeners;

        [SerializeField] GameEnums.MainMenuTabs _tabId;
        [Inject] private CoroutineManager coroutineManager;
        /// <summary>
        /// Only the first instance to wake is stored, and that instance's injected CoroutineManager
        /// drives the tweeners of every button.
        /// </summary>
        static UIMainTabButton _instance;
        protected static CoroutineManager _coroutineManager { get { return _instance.coroutineManager; } }

        protected Action<bool> onStatusChanged;

        public GameEnums.MainMenuTabs GetTabId
        {
            get { return _tabId; }
        }
        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        static void OnClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);
        }

        public void SetAction(Action callback)
        {
            // Listeners add up, so calling SetAction twice runs both callbacks on each click.
            _button.onClick.AddListener(() =>
            {
                OnClick();
                callback();
            });
        }

        public void Activate()
        {
            SetStatus(true);
        }

        public void Deactivate()
        {
            SetStatus(false);
        }

        void SetStatus(bool status)
        {
            foreach (var tween in _activeTweeners)
            {
                tween.Play(status, _coroutineManager);
            }

            if (onStatusChanged != null)
                onStatusChanged(status);
        }
    }
}
