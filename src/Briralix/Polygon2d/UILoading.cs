/*
 * Drives a loading indicator through an Animator bool named by _key. The _plaing flag makes
 * repeated Play or Stop calls do nothing. It can also show and hide the GameObject, and it can
 * start or stop itself when enabled or disabled.
 */
using Briralix.Polygon2d;
using UnityEngine;
using UnityEngine.UI;

public class UILoading : Briralix.Polygon2d.UILoading
{
}

namespace Briralix.Polygon2d
{
    public class UILoading : MonoBehaviour
    {
        [SerializeField]
        private string _key = "loading";

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private bool _autoPlayOnEnable;

        [SerializeField]
        private bool _hideIfDisable;

        private bool _plaing;

        public void Play()
        {
            if (!_plaing)
            {
                _plaing = true;

                if (_hideIfDisable)
                    gameObject.SetActive(true);
                // The bool is set only while the animator is enabled and the object is active;
                // otherwise OnEnable applies it later.
                if (_animator.enabled && gameObject.activeInHierarchy)
                    _animator.SetBool(_key, true);
            }
        }

        public void Stop(bool reset)
        {
            if (_plaing)
            {
                _plaing = false;

                // Without reset, the animator is frozen instead of having its bool cleared.
                if (!reset) _animator.enabled = false;
                else if (_animator.enabled && gameObject.activeInHierarchy)
                    _animator.SetBool(_key, false);

                if (_hideIfDisable)
                    gameObject.SetActive(false);
            }
        }

        private void OnEnable()
        {
            _animator.enabled = true;
            // Re-applies the bool, because disabling turned the animator off and the earlier
            // SetBool may have been skipped.
            if (_plaing)
                _animator.SetBool(_key, true);
            else if (_autoPlayOnEnable)
                Play();
        }

        private void OnDisable()
        {
            _animator.enabled = false;
            // Clears the playing state so the next enable starts the animation again through Play.
            if (_autoPlayOnEnable)
                Stop(true);
        }
    }
}
