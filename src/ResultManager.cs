/*
 * Shows one randomly chosen result animation each time a PlayResultSignal arrives, activating only
 * that animator's object, playing its sound and firing its trigger.
 */
using UnityEngine;
using Zenject;

public class ResultManager : MonoBehaviour
{
    [SerializeField] private ResultAnimator[] _animators;

    [Inject] private readonly SignalBus _signalBus;

    private void Awake()
    {
        _signalBus.Subscribe<PlayResultSignal>(Play);
    }

    private void Start()
    {
        gameObject.SetActive(false);
    }

    private void Play()
    {
        if(_animators.Length > 0)
        {
            gameObject.SetActive(true);
            // Integer Random.Range excludes the upper bound, so with 3 animators the index is 0, 1
            // or 2.
            var animator = _animators[Random.Range(0, _animators.Length)];
            if (animator != null)
            {
                foreach (var item in _animators)
                {
                    item.gameObject.SetActive(item == animator);
                }

                AudioManager.PlayOneShot(animator._sound);
                animator.Play();
            }
        }
    }
}
