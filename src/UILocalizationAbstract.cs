/*
 * Base for components that adapt a UI element to the current locale. Start runs Localize once and,
 * by default, then removes the component; ForceLocalize reruns it while the component still
 * exists. Localization goes through the shared LocalizationManager instance.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public abstract class UILocalizationAbstract : MonoBehaviour
{
    [SerializeField]
    protected bool _destroyAfterTranslate = true;

    protected LocalizationManager _localizationManager
    {
        get
        {
            return LocalizationManager.Instance;
        }
    }

    protected virtual void Start()
    {
        Localize();

        if (_destroyAfterTranslate)
        {
            // Destroys only this component, not the GameObject, so ForceLocalize is no longer
            // reachable afterwards.
            Destroy(this);
        }
    }

    public virtual void ForceLocalize()
    {
        Localize();
    }

    protected abstract void Localize();
}

[RequireComponent(typeof(Text))]
public abstract class UILocalizationTextAbstract : UILocalizationAbstract
{
    /// <summary>
    /// Assigned in the inspector; RequireComponent only guarantees that a Text exists on the
    /// object.
    /// </summary>
    [SerializeField]
    private Text _text;

    protected Text Text
    {
        get { return _text; }
    }
}
