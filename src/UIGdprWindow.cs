/*
 * Consent window: Show re-localizes its texts and fades it in. Link taps in the welcome text
 * either open a native options popup or an external URL. The accept button fires
 * GdprInitializeSignal and hides the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIGdprWindow : MonoBehaviour
{
	public const string PrefabName = "UIGdprWindow";

	[SerializeField] private Button                 _acceptWelcomeButton;
	[SerializeField] private UILocalizationPlatformText _welcomeText;
	[SerializeField] private GameEnums.LocalizationKey          _optionsTitleKey;
	[SerializeField] private GameEnums.LocalizationKey          _optionsMessageKey;
	[SerializeField] private UICanvasAlphaTween   _tweener;
	[SerializeField] private List<UILocalizationAbstract>     _localizationItems;

	[Inject] private readonly SignalBus          _signalBus;
	[Inject] private readonly NativePopupManager _nativePopupManager;

	private void Awake()
	{
		this._acceptWelcomeButton.onClick.AddListener(this.Close);
		this._welcomeText.AddHrefClick(this.OpenLink);
	}

	public void Show()
	{
		// Null entries in the serialized list are skipped, so an unassigned slot does not stop the
		// others from localizing.
		foreach (UILocalizationAbstract item in _localizationItems)
		{
			if (item != null)
			{
				item.ForceLocalize();
			}
		}
		this._tweener.Play(true, null);
	}

	private void OpenLink(string link)
	{
		string key = link;
		switch (key)
		{
			// Only the literal link "options" opens the native popup; any other href value is
			// passed to the OS as a URL.
			case "options":
				this._nativePopupManager.ShowPopup(this._optionsTitleKey, this._optionsMessageKey, GameEnums.LocalizationKey.UIGdpr_OpenSettings);
				break;
			default:
				Application.OpenURL(link);
				break;
		}
	}

	private void Close()
	{
		// The signal is fired before the window deactivates itself, so listeners run while it is
		// still active.
		this._signalBus.Fire<GdprInitializeSignal>();
		this.gameObject.SetActive(false);
	}
}
