/*
 * Tab button for the daily page. On Awake it writes today's day number on both label states and
 * decides whether to show a badge. The badge appears when some daily image dated tomorrow has not
 * been worked on and tomorrow's badge has not already been seen. Opening the tab hides the badge
 * and records that date in user prefs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIDailyTabButton : UIMainTabButton
    {
        [SerializeField] private Text _dailyActiveButtonDate;
        [SerializeField] private Text _dailyInactiveButtonDate;
        [SerializeField] private GameObject _badge;

        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;

        protected override void Awake()
        {
            base.Awake();
            _dailyActiveButtonDate.text = DateTime.Now.Day.ToString();
            _dailyInactiveButtonDate.text = DateTime.Now.Day.ToString();

            // show badge
            var tomorrowDate = DateTime.Today.AddDays(1);
            // For example, on 31 January tomorrow's Day is 1, so the method returns here and the
            // badge keeps its scene state.
            if (tomorrowDate.Day == 1) // today is the last day of the current month
                return;

            // skip if the badge for tomorrow was already seen
            var lastDailyNotificationCheck = UserPrefsManager.GetObj<object>(GameEnums.UserPrefsKeys.daily_badge_date, null);
            // The saved value is read as object, so the type is checked before the cast. A missing
            // key yields null and falls through.
            if (lastDailyNotificationCheck != null && lastDailyNotificationCheck is DateTime && (DateTime)lastDailyNotificationCheck == tomorrowDate)
                return;

            // check work status of images for the next day
            var count = _runtimeGameConfig.DailyImages.Count(i => i.Value.DailyDate == tomorrowDate && !_runtimeGameConfig.IsImageWorkedOn(i.Key));
            if (count > 0)
                _badge.SetActive(true);
            else
                _badge.SetActive(false);

            // The handler is attached only when Awake gets this far. After either early return,
            // activating the tab leaves the badge and the stored date untouched.
            onStatusChanged += OnStatusChanged;
        }

        /// <summary>
        /// Runs only when the tab becomes active while the badge is visible. Storing tomorrow's
        /// date makes the next Awake return at the already-seen check.
        /// </summary>
        protected virtual void OnStatusChanged(bool status)
        {
            if (_badge.activeSelf && status)
            {
                _badge.SetActive(false);
                UserPrefsManager.SetObj(GameEnums.UserPrefsKeys.daily_badge_date, DateTime.Today.AddDays(1), true);
            }
        }
    }
}
