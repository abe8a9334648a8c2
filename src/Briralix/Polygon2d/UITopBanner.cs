/*
 * One part of a partial top-banner view. AwakeTopBanner records the viewport's size and centres
 * its horizontal anchors. It also clears the black backdrop, makes the outer background visible
 * and blocking, caches the Animator and subscribes to StreakFireSignal. Show restores that
 * recorded size and may set the animator flag one frame later.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UITopBanner : Briralix.Polygon2d.UITopBanner
{
}

namespace Briralix.Polygon2d
{
    public partial class UITopBanner
    {
        [SerializeField]
        private Color _colorDefault;

        [SerializeField]
        private Color _colorFire;

        [SerializeField]
        private CanvasGroup _blackbackground;

        [SerializeField]
        private CanvasGroup _outBackground;

        [SerializeField]
        private RectTransform _bannerViewport;

        [SerializeField]
        private RectTransform _openPosition;

        [SerializeField]
        private RectTransform _topLimit;

        [SerializeField]
        private RectTransform _bottomLimit;

        [SerializeField]
        private Image _messageText;

        [Inject]
        private readonly CoroutineManager coroutineManager;

        [Inject]
        private readonly SignalBus signalBus;

        private Animator _animator;

        private float firstDelay;

        private Vector2 _resetSizeDelta;

        Coroutine _moveCoroutine;

        /// <summary>
        /// Must run before Show, which relies on the saved size and the cached Animator.
        /// </summary>
        private void AwakeTopBanner()
        {
            _resetSizeDelta = _bannerViewport.sizeDelta;

            _blackbackground.alpha = 0.0f;
            _bannerViewport.anchorMin = new Vector2(0.5f, _bannerViewport.anchorMin.y);
            _bannerViewport.anchorMax = new Vector2(0.5f, _bannerViewport.anchorMax.y);
            _outBackground.alpha = 1.0f;
            _outBackground.interactable = true;
            _outBackground.blocksRaycasts = true;

            _animator = GetComponent<Animator>();

            signalBus.Subscribe<StreakFireSignal>(OnFire);
        }

        public void Show(Color color)
        {
            _bannerViewport.sizeDelta = _resetSizeDelta;

            if (_moveCoroutine != null)
                StartCoroutine(ShowCoroutine());
        }

        /// <summary>
        /// Waits a frame before setting the flag. With animations disabled it sets "RedSnake"
        /// instead of "Show".
        /// </summary>
        private IEnumerator ShowCoroutine()
        {
            yield return null;

            if (runtimeGameConfig.Settings.DisableAnimations)
                _animator.SetBool("RedSnake", true);
            else _animator.SetBool("Show", true);
        }

        public void PlayShow()
        {
        }

        public void Hide()
        {
            // Deactivating the GameObject also stops coroutines running on this component.
            this.gameObject.SetActive(false);
        }

        public void PlayHide()
        {
        }

        /// <summary>
        /// The handle is cleared even when nothing was running, so a null _moveCoroutine always
        /// means idle.
        /// </summary>
        private void StopMoveCoroutine()
        {
            if (_moveCoroutine != null)
                StopCoroutine(_moveCoroutine);
            _moveCoroutine = null;
        }

        private void OnFire(StreakFireSignal signal)
        {
        }
    }
}
