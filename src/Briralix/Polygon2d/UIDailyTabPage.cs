/*
 * Links a calendar and a daily image list so that each reacts to the other. List scrolling is
 * passed to the calendar, calendar height becomes list top padding, and date clicks move the list.
 * When a new month is scrolled into view, the calendar date changes. Start subscribes first and
 * then pushes the current calendar height and list images by hand, so state that existed before
 * the handlers were attached is still applied. OnDestroy removes every handler. Activation and the
 * end of the status tween bracket the tab change with start-drag and end-drag signals keyed by the
 * Daily mode name.
 */
using System;
using UnityEngine;
using Zenject;
using Briralix.Polygon2d;

namespace Briralix.Polygon2d
{
    public class UIDailyTabPage : UIMainTabPage
    {
        [SerializeField] protected CalendarController calendar;
        [SerializeField] protected UIDailyList list;

        [Inject] private readonly SignalBus _signalBus;

        /// <summary>
        /// Guards Subscribe and Unsubscribe, so repeated calls never add or remove a handler twice.
        /// </summary>
        private bool subscribed;

        void Start()
        {
            Subscribe();
            OnCalendarSizeUpdated(calendar.Height);
            OnListInitialized();
        }

        void OnDestroy()
        {
            Unsubscribe();
        }

        public override void Deactivate()
        {
            base.Deactivate();            
        }

        /// <summary>
        /// The start-drag signal is fired before the base class starts the show tween. The matching
        /// end-drag signal comes from OnStatusChanged once that tween reports completion.
        /// </summary>
        public override void Activate()
        {
            _signalBus.Fire(new OnUIImageListStartDragSignal(GameEnums.ImageListMode.Daily.ToString()));
            base.Activate();
            AnalyticsManager.LogDailyShown();
        }

        protected override void OnStatusChanged(bool status)
        {
            base.OnStatusChanged(status);
            _signalBus.Fire(new OnUIImageListEndDragSignal(GameEnums.ImageListMode.Daily.ToString()));
        }

        /// <summary>
        /// The float height is rounded to whole pixels for the padding. The second argument is true
        /// only while the list's ContentPosition exceeds 2.
        /// </summary>
        protected void OnCalendarSizeUpdated(float size)
        {
            list.UpdateTopPadding(Mathf.RoundToInt(size), list.ContentPosition > 2);
        }

        protected void OnListScrolled(float delta, float position)
        {
            calendar.OnListScrolled(delta, position);
        }

        protected void OnListInitialized()
        {
            calendar.SetData(list.Images);
        }

        /// <summary>
        /// Acts only while the calendar is open and not almost fully shown; within 5 units of full
        /// height it is left alone.
        /// </summary>
        protected void OnListFinishedScrolling()
        {
            if (!calendar.Opened)
                return;

            // do not touch if touching calendar
            if (calendar.VisibleHeight > calendar.Height - 5)
                return;

            // With Height 400 and VisibleHeight 300, 300 > 200, so the list moves by -100. With
            // VisibleHeight 150 it moves by 150 minus paddingBottom instead.
            if (calendar.VisibleHeight > calendar.Height / 2)
                list.MoveDelta(-calendar.Height + calendar.VisibleHeight);
            else
                list.MoveDelta(calendar.VisibleHeight - calendar.paddingBottom);
        }

        protected void OnDateClicked(DateTime dateTime)
        {
            list.MoveToDate(dateTime);
        }

        protected void OnNewMonthScrolled(DateTime date)
        {
            calendar.SetDate(date);
        }

        protected void Subscribe()
        {
            if (!subscribed)
            {
                subscribed = true;
                calendar.EvSizeChanged += OnCalendarSizeUpdated;
                calendar.EvClicked += OnDateClicked;

                list.EvScrolled += OnListScrolled;
                list.EvInitialized += OnListInitialized;
                list.EvFinishedScrolling += OnListFinishedScrolling;
                list.EvNewMonthScrolled += OnNewMonthScrolled;
            }
        }

        protected void Unsubscribe()
        {
            if (subscribed)
            {
                subscribed = false;
                calendar.EvSizeChanged -= OnCalendarSizeUpdated;
                calendar.EvClicked -= OnDateClicked;

                list.EvScrolled -= OnListScrolled;
                list.EvInitialized -= OnListInitialized;
                list.EvFinishedScrolling -= OnListFinishedScrolling;
                list.EvNewMonthScrolled -= OnNewMonthScrolled;
            }
        }
    }
}
