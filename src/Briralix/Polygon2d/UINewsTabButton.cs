/*
 * Tab button for the news page. It shows a badge when news items exist and the configured news
 * version is greater than the last version stored as read, which defaults to 0. For example,
 * version 5 against a stored 3 shows the badge. Activating the tab while the badge is on hides it
 * and stores the current version, so the badge returns only after the version rises again.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UINewsTabButton : UIMainTabButton
    {
        [SerializeField] private GameObject _badge;

        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;

        protected override void Awake()
        {
            base.Awake();

            CheckNewNews();
            onStatusChanged += OnStatusChanged;
        }

        void CheckNewNews()
        {
            if (_runtimeGameConfig.News != null && _runtimeGameConfig.News.Items.Count > 0 &&
                _runtimeGameConfig.Versions.News > UserPrefsManager.GetInt(GameEnums.UserPrefsKeys.last_read_news, 0))
            {
                _badge.SetActive(true);
            }
            else
            {
                _badge.SetActive(false);
            }
        }

        protected virtual void OnStatusChanged(bool status)
        {
            if (_badge.activeSelf && status)
            {
                _badge.SetActive(false);
                // The version is cast to int because user prefs store an int here. From then on
                // CheckNewNews compares the config version against this saved number.
                UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.last_read_news, (int)_runtimeGameConfig.Versions.News, true);
            }
        }
    }
}
