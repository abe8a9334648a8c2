/*
 * Loads scenes asynchronously and keeps a static stack of scene names for back navigation, which
 * outlives scene loads. LoadScene(Scenes) pushes the active scene before loading, while
 * BackToPreviousScene pops and loads without pushing. The LoadViewer overloads set
 * RuntimeGameConfig.ImageItemKey, optionally after an interstitial ad, then go through
 * LoadViewerWithImage. Awake exposes the component as the static Instance.
 */
using GameEnums;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneLoader : MonoBehaviour, IInitializable
{
    #region Variables

    #region Private
    private static readonly Stack<string> _scenes = new Stack<string>();

    [Inject] private readonly GameConfig _gameConfig;
    [Inject] private readonly UISplashScreen _splashScreen;
    [Inject] private readonly GlobalCoroutineManager _globalCoroutineManager;
    [Inject(Optional = true)] private readonly AdsManager _adsManager;
    [Inject(Optional = true)] private readonly UISharingMenu _sharingMenu;

    #endregion

    #region Public

    public static SceneLoader Instance { get; private set; }

    public bool IsViewer
    {
        get { return SceneManager.GetActiveScene().name == _gameConfig.Scenes[Scenes.Viewer]; }
    }

    #endregion

    #endregion

    #region Events
    #endregion

    #region Event handlers
    #endregion

    #region Public methods

    public void Initialize()
    {
        Resources.UnloadUnusedAssets();
    }

    void Awake()
    {
        Instance = this;
    }

    public void LoadScene(Scenes scene)
    {
        if (_gameConfig.Scenes.ContainsKey(scene))
        {
            string sceneName = _gameConfig.Scenes[scene];
            // The Viewer is never pushed, and the Peek check avoids stacking the same scene twice
            // in a row. As a result, Back from a scene opened from the viewer returns to the scene
            // before the viewer.
            if (SceneManager.GetActiveScene().name != _gameConfig.Scenes[Scenes.Viewer])
            {
                if (_scenes.Count == 0 || _scenes.Peek() != SceneManager.GetActiveScene().name) 
                {
                    _scenes.Push(SceneManager.GetActiveScene().name);
                }
            }

            if (scene != Scenes.Viewer) 
            {
                RuntimeGameConfig.ImageItemKey = string.Empty;
            }

            LoadScene(sceneName);
        }
    }

    public void BackToPreviousScene() 
    {
        // Pops only while more than one entry remains; for example, a stack holding just MainMenu
        // makes Back do nothing.
        if (_scenes.Count > 1)
        {
            var scene = _scenes.Pop();
            LoadScene(scene);
        }
    }

    public void LoadViewer(string imageKey, bool ads, RawImage image, Vector2 sizeDelta, Vector2 position) 
    {
        if (ads)
        {
            _adsManager.PlayAd(AdsManager.AdType.ViewerInterstitial, () =>
            {
                if (_sharingMenu != null)
                {
                    _sharingMenu.Close(true);
                }
                // In the ad callback, the splash is shown from the image's rect and the viewer
                // scene loads in its completion callback.
                _splashScreen.Show(image, sizeDelta, position, () => LoadViewerScene(imageKey));
            });
        }
        else
        {
            if (_sharingMenu != null)
            {
                _sharingMenu.Close(true);
            }
            _splashScreen.Show(image, sizeDelta, position, () => LoadViewerScene(imageKey));
        }
    }

    public void LoadViewer(string imageKey, bool ads)
    {
        _splashScreen.Show(false);
        if (ads)
        {
            _adsManager.PlayAd(AdsManager.AdType.ViewerInterstitial, () => LoadViewerScene(imageKey));
        }
        else
        {
            LoadViewerScene(imageKey);
        }
    }
    #endregion

    #region Private methods

    private void LoadViewerScene(string imageKey) 
    {
        // Set before loading; the enum LoadScene clears this key only for non-viewer targets.
        RuntimeGameConfig.ImageItemKey = imageKey;
        LoadViewerWithImage();
    }

    private void LoadScene(string sceneName)
    {
        if (_adsManager != null) 
        {
            _adsManager.HideBanner();
        }

        if (!string.IsNullOrEmpty(sceneName))
        {
            // Runs on the global coroutine manager when one is injected. Otherwise it runs on this
            // component, whose coroutines stop if it is disabled or destroyed.
            if (_globalCoroutineManager != null)
            {
                _globalCoroutineManager.StartCoroutine(LoadAsyncScene(sceneName));
            }
            else
            {
                StartCoroutine(LoadAsyncScene(sceneName));
            }
        }
    }

    private IEnumerator LoadAsyncScene(string scene)
    {
        if (scene == _gameConfig.Scenes[Scenes.Viewer])
        {
            _splashScreen.Show(false);
        }

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(scene);
        yield return new WaitUntil(() => asyncLoad.isDone);
    }

    private void LoadViewerWithImage()
    {
        // With an empty stack, e.g. on a first launch into the tutorial, BottomMenu and List are
        // seeded and the string overload loads the Viewer without pushing the current scene. Back
        // then pops List, leaving BottomMenu, where Back stops.
        if (_scenes.Count == 0)
        {
            _scenes.Push(_gameConfig.Scenes[Scenes.BottomMenu]);
            _scenes.Push(_gameConfig.Scenes[Scenes.List]);
            LoadScene(_gameConfig.Scenes[Scenes.Viewer]);
        }
        else
        {
            LoadScene(Scenes.Viewer);
        }
    }
    #endregion
}
