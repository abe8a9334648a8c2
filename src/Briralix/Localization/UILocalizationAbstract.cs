/*
 * Base for components that localize a UI element once: Start calls the subclass's Localize and,
 * unless _destroyAfterTranslate is cleared, destroys the component right after. ForceLocalize
 * reruns Localize on demand.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Localization
{
    public abstract class UILocalizationAbstract : MonoBehaviour
    {
        [SerializeField] protected bool _destroyAfterTranslate = true;

        protected LocalizationManager _localizationManager => LocalizationManager.Instance;
        protected abstract void Localize();

        protected virtual void Start()
        {
            Localize();

            if (_destroyAfterTranslate)
                Destroy(this);
        }

        public virtual void ForceLocalize() => Localize();
    }
}
