/*
 * Switches the main screen between three tabs on a scroll snap: library 0, works 1 and settings 2.
 * Each tab's button and page are kept in step with the snap. Awake wires the buttons and sets the
 * snap's starting page from the static _lastPage, and Start waits a frame and opens that page.
 * OpenPage deactivates the current button and page and activates the new ones. Dispose copies the
 * current page into the static, so a later controller reopens the same tab.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Zenject;
using UnityEngine.UI.Extensions;
using System.Collections;

public class UIMainTabController : MonoBehaviour, IDisposable
{
    #region Inspector properties and methods

    [SerializeField]
    private ScrollSnapBase _scrollSnap;

    [SerializeField]
    private UIMainTabButton _libraryButton;
    [SerializeField]
    private UIMainTabButton _worksButton;
    [SerializeField]
    private UIMainTabButton _settingsButton;

    [SerializeField]
    private UIMainTabPage _libraryPage;
    [SerializeField]
    private UIMainTabPage _worksPage;
    [SerializeField]
    private UIMainTabPage _settingsPage;

    #endregion //Inspector properties and methods

    #region Private properties and methods

    private static int _lastPage = 0;
    /// <summary>
    /// -1 means no page is open yet, so the first OpenPage always runs and deactivates nothing.
    /// </summary>
    private int _currentPage = -1;

    private void Awake()
    {
        _libraryButton.SetAction(() =>
        {
            OpenPage(0);
            AnalyticsManager.LogLibraryTapped();
        });
        _worksButton.SetAction(() =>
        {
            OpenPage(1);
            AnalyticsManager.LogWorkHistoryTapped();
        });
        _settingsButton.SetAction(() =>
        {
            OpenPage(2);
            AnalyticsManager.LogSettingsTapped();
        });

        // Sets both the start screen and the snap's current page, so the snap begins on the
        // remembered tab.
        _scrollSnap.StartingScreen = _scrollSnap._currentPage = _lastPage;
    }
    private IEnumerator Start()
    {
        yield return null;

        OpenPage(_lastPage);
    }
    private void OpenPage(int page)
    {
        // Re-selecting the open tab changes nothing.
        if (_currentPage != page)
        {
            ChangeStatusButtons(page);
            _scrollSnap.ChangePage(page);
            _currentPage = page;
        }
    }
    /// <summary>
    /// Page numbers other than 0 to 2 fall through both switches and change nothing.
    /// </summary>
    private void ChangeStatusButtons(int page, bool force = false)
    {
        switch (_currentPage)
        {
            case 0:
                _libraryButton.Deactivate();
                _libraryPage.Deactivate();
                break;
            case 1:
                _worksButton.Deactivate();
                _worksPage.Deactivate();
                break;
            case 2:
                _settingsButton.Deactivate();
                _settingsPage.Deactivate();
                break;
        }

        switch (page)
        {
            case 0:
                _libraryButton.Activate();
                _libraryPage.Activate();
                break;
            case 1:
                _worksButton.Activate();
                _worksPage.Activate();
                break;
            case 2:
                _settingsButton.Activate();
                _settingsPage.Activate();
                break;
        }
    }

    #endregion //Private properties and methods

    #region IDisposable implementation

    public void Dispose()
    {
        _lastPage = _currentPage;
    }

    #endregion //IDisposable implementation
}
