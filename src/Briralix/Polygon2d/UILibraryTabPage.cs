/*
 * Library tab page. When it activates it fires a start-drag signal, and when its status tween
 * completes it fires an end-drag signal. Both signals are keyed by the category currently selected
 * in the category tab controller, and showing the page is logged to analytics.
 */
using UnityEngine;
using Zenject;
using Briralix.Polygon2d;

namespace Briralix.Polygon2d
{
    public class UILibraryTabPage : UIMainTabPage
    {
        [SerializeField] private UICategoryTabController _categoryTabController;

        [Inject] private readonly SignalBus _signalBus;

        public override void Activate()
        {
            _signalBus.Fire(new OnUIImageListStartDragSignal(_categoryTabController.GetCurrentCategory));
            base.Activate();
            AnalyticsManager.LogLibraryShown();
        }

        protected override void OnStatusChanged(bool status)
        {
            base.OnStatusChanged(status);
            // The category is read again here, so if the selection changed during the tween, this
            // key differs from the one used in Activate.
            _signalBus.Fire(new OnUIImageListEndDragSignal(_categoryTabController.GetCurrentCategory));
        }
    }
}
