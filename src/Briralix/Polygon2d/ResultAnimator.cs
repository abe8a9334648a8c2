/*
 * Wraps one result animation: Play fires the configured Animator trigger, and _sound names the
 * clip ResultManager plays alongside it.
 */
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class ResultAnimator : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private ParticleSystem _confettiParticles;
        [SerializeField]
        private string _triggerName = "trigger";
        [SerializeField]
        public GameEnums.Sounds _sound;

        public void Play()
        {
            // With no Animator assigned, Play does nothing.
            if (_animator != null)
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
}
