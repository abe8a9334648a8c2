/*
 * A two-page scroll snap acts as an on/off switch: page 0 means on and page 1 means off. Every
 * page change, whether from a tap or from the IsEnable setter, goes through
 * OnSelectionPageChangedEvent, which updates the state, plays the color tween, logs the change and
 * calls the owner's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System;

namespace Briralix.Polygon2d
{
	public class UISettingsToggler : MonoBehaviour
	{
		#region Params
		[SerializeField]
		public string _itemId;
		[SerializeField]
		public Button _button;
		[SerializeField]
		public ScrollSnapBase _scrollSnap;
		[SerializeField]
		public UIImageColorTween _tweener;
        #endregion
        
		private bool _enable;
		private Action<bool> _callback;
		private CoroutineManager _coroutineManager;

		public bool IsEnable
		{
			get
			{
				return _enable;
			}
			set
			{
				if(_enable == value)
				{
					return;
				}
				SetStatus(value);
			}
		}

		public void Initialize(bool state, CoroutineManager coroutineManager, Action<bool> callback)
		{
			// If any of these is missing, the toggler stays uninitialized and no listeners are
			// added.
			if(string.IsNullOrEmpty(_itemId) || _scrollSnap == null || _button == null)
			{
				return;
			}
			_coroutineManager = coroutineManager;
			// Starting on page 0 for true and page 1 for false. The coroutine waits one frame
			// before playing the "on" tween.
			_scrollSnap.StartingScreen = state ? 0 : 1;
            _coroutineManager.StartCoroutine(InitializeCoroutine());
			_enable = state;
			_callback = callback;
			
			_button.onClick.AddListener(
				() => {
					AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                    OnButtonRightClick();
                }
			);
			_scrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChangedEvent);
		}

        System.Collections.IEnumerator InitializeCoroutine()
        {
            yield return null;
            if (_scrollSnap.StartingScreen == 0)
            {
                _tweener.Play(true, _coroutineManager, null);
            }
        }

		public void Disable()
		{
			_button.transform.parent.gameObject.SetActive(false);
		}
		
		private void OnButtonRightClick()
		{
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

            // Flips between the pages: 0 becomes 1 and 1 becomes 0.
            _scrollSnap.ChangePage(1 - _scrollSnap.CurrentPage);
		}
		
		private void SetStatus(bool status)
		{
			_scrollSnap.ChangePage(status ? 0 : 1);
		}
		
		private void OnSelectionPageChangedEvent(int page)
		{
			// Page 0 maps to true and any other page to false.
			bool newState = page == 0;
			_enable = newState;
			_tweener.Play(newState, _coroutineManager, null);
            AnalyticsManager.LogSettingsToggleer(_itemId, newState);
            _callback(newState);
		}
	}
}
