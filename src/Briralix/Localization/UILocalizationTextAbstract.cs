/*
 * Shared base for components that localize a UnityEngine.UI Text: it holds the assigned Text and a
 * letter-case mode, and ProcessText applies that mode to a looked-up string before subclasses
 * assign it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Localization
{
    [RequireComponent(typeof(Text))]
    public abstract class UILocalizationTextAbstract : UILocalizationAbstract
    {
        /// <summary>
        /// Must be assigned in the inspector; the Text property returns it as is.
        /// </summary>
        [SerializeField] private Text _text;

        [SerializeField] protected LettersType _type;

        protected Text Text => _text;

        /// <summary>
        /// ToUpper and ToLower without a culture follow the current culture, so casing can differ
        /// with the device language.
        /// </summary>
        protected virtual string ProcessText(string text, LettersType type)
        {
            switch (type)
            {
                case LettersType.UPPER:
                    return text.ToUpper();
                case LettersType.LOWER:
                    return text.ToLower();
                default:
                    return text;
            }
        }

        /// <summary>
        /// NORMAL is the first value, so a field never set leaves text unchanged.
        /// </summary>
        public enum LettersType
        {
            NORMAL,
            UPPER,
            LOWER
        }
    }
}
