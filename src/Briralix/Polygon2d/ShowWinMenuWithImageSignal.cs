/*
 * Immutable message asking for the win menu to be shown. It pairs a sharing-menu status with a
 * texture delegate, which is invoked only when a receiver calls it.
 */
using Briralix.Polygon2d;
using System;
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class ShowWinMenuWithImageSignal
    {
        public readonly GameEnums.SharingMenuStatus Status;
        public readonly Func<Texture> Texture;

        public ShowWinMenuWithImageSignal(GameEnums.SharingMenuStatus status, Func<Texture> texture)
        {
            Status = status;
            Texture = texture;
        }
    }    
}
