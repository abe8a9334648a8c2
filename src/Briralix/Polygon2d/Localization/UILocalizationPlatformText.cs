/*
 * Extends localized text with per-platform link and price substitution for a TextPic. After the
 * base sets the translated text, Localize replaces each configured link placeholder with its
 * Android value. When _checkPrice is on, it also replaces each "[key]" of a paid item with that
 * item's Price. It then writes the result back and mirrors it to an optional plain Text. Awake
 * subscribes to IAPInitializeSignal so the text is rebuilt once purchases initialize, and hooks
 * link clicks to InternetManager.OpenURL.
 */
using System;
using Briralix.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d.Localization {
    public class UILocalizationPlatformText : UILocalizationText {
        [SerializeField] protected UnityEngine.UI.Extensions.TextPic _textPic;
        [SerializeField] protected bool _openUrl= true;

        [SerializeField] protected bool _checkPrice;
        [SerializeField] protected Text _fakeText;

        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject] private readonly SignalBus _signalBus;

        /// <summary>
        /// When _checkPrice is on, the injected SignalBus must already be set when Awake runs.
        /// </summary>
        protected virtual void Awake()
        {
            if (_checkPrice)
                _signalBus.Subscribe<IAPInitializeSignal>(OnIapInitialize);

            if (_openUrl)
                AddHrefClick(InternetManager.OpenURL);
        }

        public virtual void AddHrefClick(Action<string> action)
        {
            // Without a TextPic no listener is added, so links in the text do nothing on click.
            if (_textPic != null)
                _textPic.onHrefClick.AddListener(action.Invoke);
        }

        protected override void Localize()
        {
            base.Localize();
            var text = Text.text;
            foreach (var link in _gameConfig.PlatformLinks)
                if (text.Contains(link.Text))
                    text = text.Replace(link.Text, link.Android);

            if (_checkPrice)
                foreach (var pair in _runtimeGameConfig.PaidItems.Items)
                {
                    // For a paid item keyed gems, "[gems]" becomes that item's Price string;
                    // base.Localize reloads the raw string each time, so a rerun finds the
                    // placeholders again.
                    var key = "[" + pair.Key + "]";
                    if (text.Contains(key))
                        text = text.Replace(key, pair.Value.Price);
                }

            Text.text = text;
            // Called only once Text.text holds the final string.
            if (_textPic != null)
                _textPic.Reset_m_HrefInfos();
            SetFakeText();
        }

        /// <summary>
        /// Copies TextPic's OutputText and its formatting onto a plain Text; when _fakeText is set,
        /// _textPic must be set too.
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

        protected virtual void OnIapInitialize(IAPInitializeSignal signal) => OnIapInitialize(signal.IsComplete);

        /// <summary>
        /// A failed initialization leaves the text as it is.
        /// </summary>
        protected virtual void OnIapInitialize(bool result)
        {
            if (result)
                Localize();
        }

        /// <summary>
        /// Placeholder text with a replacement per platform; Localize reads only Android.
        /// </summary>
        [Serializable]
        public class LinkModel {
            public string Text;
            public string Android;
            public string Ios;
        }
    }
}
