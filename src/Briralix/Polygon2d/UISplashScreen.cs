/*
 * Persistent splash overlay that switches among three child screens: an initialize screen used at
 * startup, a default screen used after the first hide, and a viewer screen that animates a
 * caller's image into place. Show activates the object and replays the current screen's tweeners.
 * The Hide overloads stop those tweeners, destroy the viewer texture and deactivate the object,
 * either at once, after a delay, or once the viewer tweens finish. Delayed work runs on
 * GlobalCoroutineManager, and a scene-loaded signal re-enables hiding and starts the automatic
 * one-second hide.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UISplashScreen : MonoBehaviour, IInitializable
    {
        /// <summary>
        /// Pairs a screen's root transform with the tweeners that Show replays and Hide stops.
        /// </summary>
        [Serializable]
        public class Screen
        {
            [SerializeField]
            public Transform Transform;
            [SerializeField]
            public IUITweener[] Tweeners;
        }

        /// <summary>
        /// Adds the image and loading-indicator tweeners that WaitingTweensCoroutine waits on
        /// before running its callback.
        /// </summary>
        [Serializable]
        public class ViewerScreen : Screen
        {
            [SerializeField]
            public RawImage _rawImage;
            [SerializeField]
            public UIRectTransformTweenPosition _imagePositionTweener;
            [SerializeField]
            public UIRectTransformTweenScale _imageScaleTweener;
            [SerializeField]
            public UICanvasAlphaTween _loadingPositionTweener;
            [SerializeField]
            public IUITweener _loadingBackgroundTweener;
        }

        public const string PrefabName = "UISplashScreen";
        private static UISplashScreen _instance;
        public static UISplashScreen Instance => _instance;

        [SerializeField]
        private Screen _defaultSplashScreen;
        [SerializeField]
        private Screen _initializeSplashScreen;
        [SerializeField]
        private ViewerScreen _viewerSplashScreen;

        [Inject]
        private readonly GlobalCoroutineManager _globalCoroutineManager;
        [Inject]
        private readonly MonoBehaviourManager _monoBehaviourManager;

        [InjectOptional]
        private readonly FileManager _fileManager;

        /// <summary>
        /// False while a Show is waiting for a scene load, so any Hide without force is ignored
        /// until OnSceneLoaded runs.
        /// </summary>
        private bool _canHide = true;
        private bool _autoHide = true;

        Screen _currentSplashScreen;
        Coroutine _hideCoroutine;

        /// <summary>
        /// The first instance becomes the singleton and starts on the initialize screen. A later
        /// instance keeps a null current screen, but still subscribes to the scene-loaded signal.
        /// </summary>
        public void Initialize()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);

                _currentSplashScreen = _initializeSplashScreen;

                _defaultSplashScreen.Transform.gameObject.SetActive(false);
                _viewerSplashScreen.Transform.gameObject.SetActive(false);
            }

            _monoBehaviourManager.OnSceneLoadedSignal.AddListener(OnSceneLoaded);
            _currentSplashScreen?.Transform.gameObject.SetActive(true);
        }

        private void Awake()
        {
            // _canHide starts true, so this initial hide is not blocked and deactivates the
            // object.
            Hide(false);
        }

        private void OnDisable()
        {
            // Any deactivation while a non-default screen is current switches back to the default
            // screen. As a result, the initialize and viewer screens last only until the next hide
            // unless they are selected again.
            if (_currentSplashScreen != null && _currentSplashScreen != _defaultSplashScreen)
            {
                _currentSplashScreen.Transform.gameObject.SetActive(false);

                _currentSplashScreen = _defaultSplashScreen;
                _defaultSplashScreen.Transform.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Does nothing when the object is already active, so a running show is not restarted. A
        /// pending hide coroutine is still stopped first.
        /// </summary>
        public void Show(bool autoHide = true)
        {
            StopHidding();

            if (!gameObject.activeSelf)
            {
                // Blocks non-forced hides until OnSceneLoaded; autoHide decides whether that
                // signal then hides after one second.
                _canHide = false;
                _autoHide = autoHide;
                gameObject.SetActive(true);
                if (_currentSplashScreen != null)
                {
                    foreach (var action in _currentSplashScreen.Tweeners)
                    {
                        action.Reset();
                        action.Play(true);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the caller's RawImage into the viewer screen as its animated image. It then shows
        /// the viewer screen without auto-hide and runs callback once all four viewer tweens stop.
        /// </summary>
        public void Show(RawImage image, Vector2 sizeDelta, Vector2 position, Action callback)
        {
            StopHidding();
            if (!gameObject.activeSelf)
            {
                image.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                image.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);

                // Converts the world-space position into local coordinates of the image's root
                // canvas. First throws if no ancestor canvas has a parentless transform.
                Canvas canvasTransform = image.GetComponentsInParent<Canvas>().First(c => c.transform.parent == null);

                _viewerSplashScreen._rawImage.rectTransform.anchoredPosition = canvasTransform.transform.InverseTransformPoint(position);

                image.transform.SetParent(_viewerSplashScreen._rawImage.transform.parent, false);

                // Starts the image where the previous viewer image was placed, which is the
                // converted position set above.
                image.rectTransform.anchoredPosition = _viewerSplashScreen._rawImage.rectTransform.anchoredPosition;
                image.rectTransform.sizeDelta = sizeDelta;

                // The new image's own tween components replace the stored ones but inherit their
                // finish values, so the configured end position and scale carry over. The image
                // must have both components.
                UIRectTransformTweenPosition prevPositionTween = _viewerSplashScreen._imagePositionTweener;
                _viewerSplashScreen._imagePositionTweener = image.GetComponent<UIRectTransformTweenPosition>();
                _viewerSplashScreen._imagePositionTweener.SetFinishValue(prevPositionTween.GetFinishValue());

                UIRectTransformTweenScale prevScaleTween = _viewerSplashScreen._imageScaleTweener;
                _viewerSplashScreen._imageScaleTweener = image.GetComponent<UIRectTransformTweenScale>();
                _viewerSplashScreen._imageScaleTweener.SetFinishValue(prevScaleTween.GetFinishValue());

                // The old viewer image is destroyed, and the caller's image takes its place for
                // later shows and hides.
                Destroy(_viewerSplashScreen._rawImage.gameObject);

                // Removes the texture from FileManager by name when a FileManager was injected;
                // Hide later destroys this same texture.
                if (image.texture != null && _fileManager != null)
                {
                    _fileManager.RemoveImageTexture(image.texture.name);
                }

                _viewerSplashScreen._rawImage = image;

                _viewerSplashScreen._loadingPositionTweener.Reset();

                if (_currentSplashScreen != _viewerSplashScreen)
                {
                    _currentSplashScreen.Transform.gameObject.SetActive(false);

                    _currentSplashScreen = _viewerSplashScreen;
                    _currentSplashScreen.Transform.gameObject.SetActive(true);
                }
                // Runs after the screen switch so that it replays the viewer screen's tweeners.
                // The object is still inactive here, so Show's guard passes.
                Show(false);

                _viewerSplashScreen._imagePositionTweener.Reset();
                _viewerSplashScreen._imageScaleTweener.Reset();

                _viewerSplashScreen._imagePositionTweener.Play(true);
                _viewerSplashScreen._imageScaleTweener.Play(true);
                _viewerSplashScreen._loadingPositionTweener.Play(true);
                // Only reset here; Hide(Action, bool) is what plays the background tween.
                _viewerSplashScreen._loadingBackgroundTweener.Reset();

                _globalCoroutineManager.StartCoroutine(WaitingTweensCoroutine(callback));
            }
        }

        /// <summary>
        /// Stops a pending delayed or tween-waiting hide started on GlobalCoroutineManager.
        /// </summary>
        private void StopHidding()
        {
            if (_hideCoroutine != null)
            {
                _globalCoroutineManager.StopCoroutine(_hideCoroutine);
            }
        }

        public void Hide(bool force = false)
        {
            if (_canHide || force)
            {
                if (_currentSplashScreen != null)
                {
                    foreach (var action in _currentSplashScreen.Tweeners)
                    {
                        action.Stop(false);
                    }
                }

                // The viewer image's texture is destroyed on each hide that passes the guard.
                if (_viewerSplashScreen._rawImage.texture != null)
                {
                    Destroy(_viewerSplashScreen._rawImage.texture);
                }

                // Deactivation triggers OnDisable, which returns the current screen to the default
                // one.
                gameObject.SetActive(false);
            }
        }

        public void Hide(float delay)
        {
            if (gameObject.activeInHierarchy)
            {
                // While the object is active, the hide happens after delay seconds on
                // GlobalCoroutineManager; otherwise it happens straight away.
                _hideCoroutine = _globalCoroutineManager.StartCoroutine(HideCoroutine(delay));
            }
            else
            {
                Hide(false);
            }
        }

        public void Hide(Action callback, bool force = false)
        {
            // Reverses the loading tween and plays the background tween, giving
            // WaitingTweensCoroutine a closing animation to wait for.
            if (_viewerSplashScreen.Transform.gameObject.activeSelf)
            {
                _viewerSplashScreen._loadingPositionTweener.Play(false);
                _viewerSplashScreen._loadingBackgroundTweener.Play(true);
            }

            if (gameObject.activeInHierarchy)
            {
                _hideCoroutine = _globalCoroutineManager.StartCoroutine(WaitingTweensCoroutine(() =>
                {
                    Hide(force);
                    callback();
                }));
            }
            else
            {
                // When the overlay is already inactive, there is no tween wait and no hide;
                // callback runs at once.
                callback();
            }
        }

        private IEnumerator HideCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            Hide(false);
            _hideCoroutine = null;
        }

        private IEnumerator WaitingTweensCoroutine(Action callback)
        {
            // Checks each frame until the two image tweens and both loading tweens all report
            // inactive, regardless of which screen is current.
            yield return new WaitUntil(() => !_viewerSplashScreen._imageScaleTweener.Active && !_viewerSplashScreen._imagePositionTweener.Active && !_viewerSplashScreen._loadingBackgroundTweener.Active && !_viewerSplashScreen._loadingPositionTweener.Active);
            callback();
            _hideCoroutine = null;
        }

        private void OnSceneLoaded()
        {
            // Re-enables non-forced hides. The one-second delayed hide follows only if the last
            // Show asked for auto-hide, which is also the initial setting.
            _canHide = true;
            if (_autoHide)
            {
                Hide(1f);
            }
        }
    }
}
