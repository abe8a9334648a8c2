/*
 * Loads scenes asynchronously through GlobalCoroutineManager and keeps a stack of scene names for
 * back navigation. Loads by enum push the scene being left unless it is the viewer; back
 * navigation pops and loads without pushing. Opening the viewer chains several steps through
 * callbacks: cancel any video recording, check interstitial ads, animate the splash screen, then
 * store the image key and source in RuntimeGameConfig and load the viewer scene.
 */
using Zenject;
using Briralix.Polygon2d;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Briralix
{
    public class SceneLoader : IInitializable
    {
        private static SceneLoader _instance;
        public static SceneLoader Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SceneLoader();
                }
                return _instance;
            }
        }

        [Inject]
        private readonly GameConfig _gameConfig;
        [Inject]
        private readonly UISplashScreen _splashScreen;
        [Inject]
        private readonly GlobalCoroutineManager _globalCoroutineManager;

        [InjectOptional]
        private readonly AdsManager _adsManager;
        [InjectOptional]
        private readonly UISharingMenu _winMenu;

        private bool _canShownInter;

        public bool IsViewer => SceneManager.GetActiveScene().name == _gameConfig.Scenes[GameEnums.Scenes.Viewer];
        public bool IsMainMenu => SceneManager.GetActiveScene().name == _gameConfig.Scenes[GameEnums.Scenes.MainMenu];
        public bool IsInitialize => SceneManager.GetActiveScene().name == _gameConfig.Scenes[GameEnums.Scenes.Initialize];

        /// <summary>
        /// History of scenes to return to. The bottom entry is never popped, since
        /// BackToPreviousScene needs at least two entries.
        /// </summary>
        readonly Stack<string> _scenes =  new Stack<string>();

        public void Initialize()
        {
            Resources.UnloadUnusedAssets();
        }

        public void LoadScene(GameEnums.Scenes scene)
        {
            if (_gameConfig.Scenes.ContainsKey(scene))
            {
                string sceneName = _gameConfig.Scenes[scene];

                // Leaving the viewer adds nothing, and the same scene is not pushed twice in a
                // row. Example: Initialize, then MainMenu, then Viewer leaves the stack as
                // Initialize, MainMenu. Back from the viewer pops MainMenu, and a further Back
                // does nothing.
                if (SceneManager.GetActiveScene().name != _gameConfig.Scenes[GameEnums.Scenes.Viewer])
                {
                    if (_scenes.Count == 0 || _scenes.Peek() != SceneManager.GetActiveScene().name)
                    {
                        _scenes.Push(SceneManager.GetActiveScene().name);
                    }
                }

                if (scene != GameEnums.Scenes.Viewer)
                {
                    // Clears the selected image whenever the target is not the viewer;
                    // LoadViewerScene sets it again before loading the viewer.
                    RuntimeGameConfig.ImageItemKey = string.Empty;
                }

                LoadScene(sceneName);
            }
        }

        public void BackToPreviousScene()
        {
            if (_scenes.Count > 1)
            {
                string sceneName = _scenes.Pop();
                LoadScene(sceneName);
            }
        }

        /// <summary>
        /// Each step starts the next one from its callback. The scene load begins only after
        /// recording is cancelled, any ad has finished and the splash animation is complete.
        /// </summary>
        public void LoadViewer(string imageKey, bool ads, RawImage image, Vector2 sizeDelta, Vector2 position, string source)
        {
            if (_winMenu != null)
            {
                _winMenu.CancelVideoRecord(() =>
                {
                    CheckAds(ads, () =>
                    {
                        _splashScreen.Show(image, sizeDelta, position, () =>
                        {
                            LoadViewerScene(imageKey, source);
                        });
                    });
                });
            }
            else
            {
                CheckAds(ads, () =>
                {
                    _splashScreen.Show(image, sizeDelta, position, () =>
                    {
                        LoadViewerScene(imageKey, source);
                    });
                });
            }
        }

        public void LoadViewer(string imageKey, bool ads, string source)
        {
            // With no image to animate, the splash appears immediately, without auto-hide, before
            // the ad check.
            _splashScreen.Show(false);
            CheckAds(ads, () =>
            {
                LoadViewerScene(imageKey, source);
            });
        }

        /// <summary>
        /// Without an AdsManager, the callback runs at once. The first call only sets the flag and,
        /// when shown_first_inter is false, skips ads for that call. Later calls always go to
        /// CheckAndPlayAds using the interstitial type from remote config.
        /// </summary>
        private void CheckAds(bool ads, System.Action callback)
        {
            if (_adsManager != null)
            {
                if (!_canShownInter)
                {
                    _canShownInter = true;

                    if (!_gameConfig.GetRemoteConfigBooleanValue(GameEnums.RemoteConfigs.shown_first_inter, false))
                    {
                        callback();
                        return;
                    }
                }

                var type = _gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.ads_game_start_type, AdsManager.InterstitialType.Interstitial);
                _adsManager.CheckAndPlayAds(ads, AdsManager.InterstitialPlacement.StartColoring, type, callback);
            }
            else
            {
                callback();
            }
        }

        private void LoadViewerScene(string imageKey, string source)
        {
            RuntimeGameConfig.ImageItemKey = imageKey;
            RuntimeGameConfig.ViewerSource = source;

            LoadViewerWithImage();
        }

        /// <summary>
        /// A null or empty name is ignored.
        /// </summary>
        private void LoadScene(string sceneName)
        {
            if (!string.IsNullOrEmpty(sceneName))
            {
                // SceneLoader is not a MonoBehaviour, so the load coroutine runs on
                // GlobalCoroutineManager.
                _globalCoroutineManager.StartCoroutine(LoadAsyncScene(sceneName));
            }
        }

        private IEnumerator LoadAsyncScene(string scene)
        {
            if (scene == _gameConfig.Scenes[GameEnums.Scenes.Viewer])
            {
                // Viewer loads show the splash without auto-hide; if the splash is already
                // showing, this Show returns early.
                _splashScreen.Show(false);
            }  

            var asyncLoad = SceneManager.LoadSceneAsync(scene);
            yield return new WaitUntil(() => asyncLoad.isDone);
        }

        private void LoadViewerWithImage()
        {
            // With no history, as when the viewer is opened before any load by enum, the stack is
            // seeded with Initialize and MainMenu so that Back from the viewer reaches the main
            // menu. The viewer is then loaded by name, so nothing more is pushed.
            if (_scenes.Count == 0)
            {
                _scenes.Push(_gameConfig.Scenes[GameEnums.Scenes.Initialize]);
                _scenes.Push(_gameConfig.Scenes[GameEnums.Scenes.MainMenu]);
                LoadScene(_gameConfig.Scenes[GameEnums.Scenes.Viewer]);
            }
            else
            {
                // With history present, the enum path pushes the current scene before loading the
                // viewer.
                LoadScene(GameEnums.Scenes.Viewer);
            }
        }
    }
}
