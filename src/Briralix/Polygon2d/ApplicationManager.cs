/*
 * Two signal payload classes, each carrying one readonly bool set at construction. CloudHandler
 * subscribes to SyncEnableToggleSignal and fires it from its reminder dialog.
 */
using Briralix.CloudHelper;
using UnityEngine;
using Zenject;
using Briralix.Polygon2d;
using Debug = UnityEngine.Debug;

namespace Briralix.Polygon2d
{
    public class GreenModeToggleSignal
    {
        public readonly bool IsEnable;

        public GreenModeToggleSignal(bool isEnable)
        {
            IsEnable = isEnable;
        }
    }
    
    public class SyncEnableToggleSignal
    {
        public readonly bool IsEnable;

        public SyncEnableToggleSignal(bool isEnable)
        {
            IsEnable = isEnable;
        }
    }
}
