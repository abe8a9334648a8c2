/*
 * Localized text that also substitutes link tokens and product prices and can drive a TextPic with
 * clickable links. After the base text is set, each configured link token is replaced by its
 * Android target. With _checkPrice, each "[key]" token is replaced by the runtime price of that
 * paid item. The TextPic's link data is then rebuilt and its rendered output copied to an optional
 * plain Text. With _checkPrice the text is localized again once IAP initializes successfully, so
 * prices can appear after the store loads.
 */
using System;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UILocalizationPlatformText : UILocalizationText
{
	[SerializeField]
	protected TextPic _textPic;

	[SerializeField]
	protected bool _openUrl = true;

	[SerializeField]
	protected bool _checkPrice;

	[SerializeField]
    protected Text _fakeText;

    [Inject]
    private readonly GameConfig _gameConfig;

	[Inject]
	private readonly RuntimeGameConfig _runtimeGameConfig;

	[Inject]
	private readonly SignalBus _signalBus;

    protected virtual void Awake()
	{
        if (_checkPrice)
		{
			_signalBus.Subscribe<IAPInitializeSignal>(OnIapInitialize);
		}

        if (_openUrl)
	    {
	        // Link clicks open their target through Application.OpenURL.
	        AddHrefClick(Application.OpenURL);
	    }
	}

    public virtual void AddHrefClick(Action<string> action)
	{
		if (_textPic != null)
		{
			_textPic.onHrefClick.AddListener(action.Invoke);
        }
	}

	protected override void Localize()
	{
		base.Localize();
		//Localize
		var translate = Text.text;
		foreach (var link in _gameConfig.PlatformLinks)
		{
			if (translate.Contains(link.Text))
			{
				// Every occurrence of the token is replaced.
				translate = translate.Replace(link.Text, link.Android);
			}
		}

		if (_checkPrice)
		{
			foreach (var paidItem in _runtimeGameConfig.PaidItems.Items)
			{
				// Tokens are the paid-item key in square brackets, e.g. key week gives "[week]".
				var key = "[" + paidItem.Key + "]";
				if (translate.Contains(key))
				{
					translate = translate.Replace(key, paidItem.Value.Price);
				}
			}
		}

		Text.text = translate;
		if (_textPic != null)
		{
			// Link regions depend on the final text, so they are rebuilt after the substitutions.
			_textPic.Reset_m_HrefInfos();
		}
        SetFakeText();
	}

    /// <summary>
    /// Copies the TextPic output and text settings to _fakeText so both lay out the same string.
    /// </summary>
    protected virtual void SetFakeText()
    {
        if (_fakeText != null)
        {
            _fakeText.text = _textPic.OutputText;
            _fakeText.font = _textPic.font;
            _fakeText.fontSize = _textPic.fontSize;
            _fakeText.fontStyle = _textPic.fontStyle;
            _fakeText.alignment = _textPic.alignment;
            _fakeText.supportRichText = _textPic.supportRichText;
            _fakeText.horizontalOverflow = _textPic.horizontalOverflow;
            _fakeText.verticalOverflow = _textPic.verticalOverflow;
        }
    }

	protected virtual void OnIapInitialize(IAPInitializeSignal signal)
	{
		OnIapInitialize(signal.IsComplete);
	}

	/// <summary>
	/// A failed initialization leaves the text as it is.
	/// </summary>
	protected virtual void OnIapInitialize(bool result)
	{
		if (result)
		{
			Localize();
		}
	}

	[Serializable]
	public class LinkModel
	{
		public string Text;
		public string Android;
		public string Ios;
	}
}
