/*
 * Serializable data pairing an array of keys with an InverseAnchor flag.
 */
using System;

namespace Briralix.Localization
{
    [Serializable]
    public class LocalizationItem
    {
        public string[] Keys;
        public bool InverseAnchor;
    }
}
