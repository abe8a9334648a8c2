/*
 * Holds a serialized animator, trigger name and sound so another component can show one result
 * animation; Play fires the trigger only when an animator is assigned.
 */
using UnityEngine;

public class ResultAnimator : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private ParticleSystem _confettiParticles;
    [SerializeField] private string _triggerName = "trigger";
    [SerializeField] public GameEnums.Sounds _sound;
    public void Play()
    {
        if(_animator != null)
        {
            _animator.SetTrigger(_triggerName);
        }
    }

    private void PlayParticles()
    {
        if (_confettiParticles != null)
        {
            _confettiParticles.Play();
        }
    }
}
