/*
 * News tab page. Its Initialize method, the Zenject IInitializable entry point, fills the news
 * list only when the config holds a non-empty item list. It passes the News mode name as the list
 * key and a callback that does nothing. Activation and the end of the status tween fire start-drag
 * and end-drag signals under that same key, and showing the page is logged.
 */
using UnityEngine;
using Zenject;
using Briralix.Polygon2d;

namespace Briralix.Polygon2d
{
    public class UINewsTabPage : UIMainTabPage, IInitializable
    {
        [SerializeField] private UINewsList _newsList;

        [Inject] private readonly SignalBus _signalBus;
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;

        public override void Activate()
        {
            _signalBus.Fire(new OnUIImageListStartDragSignal(GameEnums.ImageListMode.News.ToString()));
            base.Activate();
            AnalyticsManager.LogNewsShown();
        }

        protected override void OnStatusChanged(bool status)
        {
            base.OnStatusChanged(status);
            _signalBus.Fire(new OnUIImageListEndDragSignal(GameEnums.ImageListMode.News.ToString()));
        }

        public void Initialize()
        {
            // If news is null or empty, the list is never initialized.
            if (_runtimeGameConfig.News != null && _runtimeGameConfig.News.Items != null && _runtimeGameConfig.News.Items.Count > 0)
            {
                _newsList.Initialize(GameEnums.ImageListMode.News.ToString(), _runtimeGameConfig.News.Items, (_) => { });
            }
        }
    }
}
