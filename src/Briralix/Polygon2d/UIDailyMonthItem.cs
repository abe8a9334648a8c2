/*
 * Month header for the daily list: SetDate keeps the date, which Date returns for month tracking,
 * and shows a localized month name with the year modulo 100.
 */
using Briralix.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class UIDailyMonthItem : MonoBehaviour
    {
        [SerializeField] private Text label;
        [SerializeField] private RectTransform container;

        private DateTime date;

        public DateTime Date {get => date; }
        public RectTransform Container => container;

        public void SetDate(DateTime date)
        {
            this.date = date;
            label.text = $"{LocalizationManager.Instance.GetValue(GetMonthName(date.Month))} '{date.Year % 100}";
        }

        /// <summary>
        /// Pads the month to two digits, so March gives key month_03 and November gives month_11.
        /// </summary>
        protected string GetMonthName(int month)
        {
            if (month < 10)
                return $"month_0{month}";

            return $"month_{month}";
        }
    }
}
