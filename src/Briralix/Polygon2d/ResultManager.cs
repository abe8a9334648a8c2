/*
 * Shows one randomly chosen result animation when a PlayResultSignal arrives. Awake subscribes
 * only when GreenMode is off, so with it on the object is never shown. Start hides the object;
 * Play reactivates it, leaves only the chosen animator's GameObject active, plays that animator's
 * sound and triggers it.
 */
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class ResultManager : MonoBehaviour
    {
        [SerializeField]
        private ResultAnimator[] _animators;

        [Inject]
        private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject]
        private readonly SignalBus _signalBus;

        private void Awake()
        {
            if (!_runtimeGameConfig.Settings.GreenMode)
            {
                _signalBus.Subscribe<PlayResultSignal>(Play);
            }
        }

        private void Start()
        {
            gameObject.SetActive(false);
        }

        void Play()
        {
            if (_animators.Length > 0)
            {
                gameObject.SetActive(true);
                // Random.Range with int bounds excludes the upper bound, so with 3 animators the
                // index is 0, 1 or 2.
                var item = _animators[Random.Range(0, _animators.Length)];
                if (item != null)
                {
                    foreach (var it in _animators)
                    {
                        it.gameObject.SetActive(it == item);
                    }

                    AudioManager.PlayOneShot(item._sound);
                    item.Play();
                }
            }
        }
    }
}
