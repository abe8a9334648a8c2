/*
 * Runs the main menu's tab bar: five tab buttons, each paired with a page inside a scroll snap,
 * selected either by a tap or by SignalBus signals. Awake registers the pairs and positions the
 * scroll snap on the tab remembered in the static _lastPage, but keeps it inactive. Start
 * re-enables it a frame later, plays the bottom-button tween and opens that tab. Opening a tab
 * deactivates the current page and button, activates the new pair and scrolls to its index.
 * Dispose copies the open tab back into _lastPage for the next instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
    public class OpenMyWorksFromNotificationSignal
    {
        
    }

    public class UIMainTabController : MonoBehaviour, IDisposable
    {
        [SerializeField]
        private ScrollSnapBase _scrollSnap;

        [SerializeField, Header("Library")]
        private UIMainTabButton _libraryButton;
        [SerializeField]
        private UIMainTabPage _libraryPage;
        
        [SerializeField, Header("Daily")]
        private UIMainTabButton _dailyButton;
        [SerializeField]
        private UIMainTabPage _dailyPage;
        
        [Header("WorksHistory"), SerializeField]
        private UIMainTabButton _worksButton;
        [SerializeField]
        private UIMainTabPage _worksPage;
        
        [SerializeField, Header("Settings")]
        private UIMainTabButton _settingsButton;
        [SerializeField]
        private UIMainTabPage _settingsPage;

        [Header("News"), SerializeField]
        private UIMainTabButton _newsButton;
        [SerializeField]
        private UIMainTabPage _newsPage;

        [SerializeField]
        private IUITweener _bottomButtonsTweener;

        /// <summary>
        /// Static, so the chosen tab outlives this component. Dispose writes it, and Awake and
        /// Start read it.
        /// </summary>
        [NonSerialized]
        private static GameEnums.MainMenuTabs _lastPage = GameEnums.MainMenuTabs.Library; 

        [Inject]
        private readonly CoroutineManager _coroutineManager;
        [Inject]
        private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject]
        private readonly SignalBus _signalBus;

        private readonly Dictionary<GameEnums.MainMenuTabs, UIMainTabPage> _pages = new Dictionary<GameEnums.MainMenuTabs, UIMainTabPage>();
        private readonly Dictionary<GameEnums.MainMenuTabs, UIMainTabButton> _buttons = new Dictionary<GameEnums.MainMenuTabs, UIMainTabButton>();

        /// <summary>
        /// Holds the enum's default value until the first successful OpenPage, and OpenPage ignores
        /// any request for the tab it holds.
        /// </summary>
        [NonSerialized]
        private GameEnums.MainMenuTabs _currentPage;

        public static GameEnums.MainMenuTabs LastPage
        {
            get => _lastPage;
            set => _lastPage = value;
        }

        private void Awake()
        {
            AddPage(_libraryPage, _libraryButton, AnalyticsManager.LogLibraryTapped);
            AddPage(_dailyPage, _dailyButton, AnalyticsManager.LogDailyTapped, AnalyticsManager.LogDailyOpened);
            AddPage(_worksPage, _worksButton, AnalyticsManager.LogWorkHistoryTapped);
            AddPage(_newsPage, _newsButton, AnalyticsManager.LogNewsTapped);
            AddPage(_settingsPage, _settingsButton, AnalyticsManager.LogSettingsTapped);

            if (_runtimeGameConfig.DailyImages == null || _runtimeGameConfig.DailyImages.Count == 0)
            {
                // Only the button is hidden; the Daily page stays registered and can still be
                // opened through OpenMainTabPageSignal.
                _dailyButton.gameObject.SetActive(false);
            }

            int pageNumber = 0;
            if (GetPageNumber(_lastPage, ref pageNumber))
            {
                // Setting both StartingScreen and _currentPage makes the scroll snap begin on the
                // remembered tab instead of its first screen.
                _scrollSnap.StartingScreen = _scrollSnap._currentPage = pageNumber;
            }
            // Kept inactive until Start has waited a frame.
            _scrollSnap.gameObject.SetActive(false);

            _signalBus.Subscribe<OpenMainTabPageSignal>(OpenPage);
            _signalBus.Subscribe<OpenMyWorksFromNotificationSignal>(OpenMyWorks);
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated tab id, so each tab can be registered only once.
        /// Pages are keyed by the page's id, but ChangeStatusButtons looks up both dictionaries by
        /// one id, so each pair needs matching ids.
        /// </summary>
        private void AddPage(UIMainTabPage page, UIMainTabButton button, Action tappedAction, Action openedAction = null)
        {
            var id = button.GetTabId;

            _pages.Add(page.GetTabId, page);
            _buttons.Add(button.GetTabId, button);

            // The tapped analytics action fires on every tap, while the page change and the opened
            // action happen only when the tab is not already open. For example, tapping Daily
            // twice logs DailyTapped twice and DailyOpened once.
            button.SetAction(() =>
            {
                tappedAction.Invoke();

                if (_currentPage != id)
                {
                    OpenPage(id);

                    openedAction?.Invoke();
                }
            });
        }

        private IEnumerator Start()
        {
            yield return null;
            
            _scrollSnap.gameObject.SetActive(true);

            yield return new WaitForEndOfFrame();
            
            _bottomButtonsTweener.Play(true, _coroutineManager);
            
            OpenPage(_lastPage);
        }

        private void OpenPage(OpenMainTabPageSignal signal)
        {
            OpenPage(signal.TabId);
        }

        private void OpenPage(GameEnums.MainMenuTabs pageId)
        {
            // A tab id with no registered page leaves every state unchanged.
            if (_currentPage != pageId)
            {
                int pageNumber = 0;
                if (GetPageNumber(pageId, ref pageNumber))
                {
                    ChangeStatusButtons(pageId);
                    
                    OpenPage(pageNumber);

                    _currentPage = pageId;
                }
            }
        }

        private void OpenPage(int page)
        {
            _scrollSnap.ChangePage(page);
        }

        private void ChangeStatusButtons(GameEnums.MainMenuTabs page, bool force = false)
        {
            // ContainsKey guards the first call, when _currentPage may not name a registered tab.
            if (_pages.ContainsKey(_currentPage))
            {
                _pages[_currentPage].Deactivate();
            }

            if (_buttons.ContainsKey(_currentPage))
            {
                _buttons[_currentPage].Deactivate();
            }

            _pages[page].Activate();
            _buttons[page].Activate();
        }

        public void OpenMyWorks()
        {
            OpenPage(GameEnums.MainMenuTabs.MyWorks);
        }

        private bool GetPageNumber(GameEnums.MainMenuTabs tabId, ref int pageId)
        {
            var result = _pages.FirstOrDefault(i => i.Value.GetTabId == tabId);
            if (result.Value != null)
            {
                // The dictionary position from IndexOf is used as the scroll-snap page number, so
                // pages must be added in Awake in the same order as they sit in the scroll snap.
                pageId = _pages.IndexOf(result.Key);

                return true;
            }

            return false;
        }

        public void Dispose()
        {
            _lastPage = _currentPage;
        }
    }
}
