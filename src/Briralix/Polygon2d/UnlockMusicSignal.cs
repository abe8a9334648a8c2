/*
 * Holds one Action, set once by the constructor and exposed read-only for the receiver to invoke.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class UnlockMusicSignal
    {
        public readonly Action Callback;

        public UnlockMusicSignal(Action callback)
        {
            Callback = callback;
        }
    }
}
