/*
 * Renders a scrollable month calendar for daily images. Awake clones 42 date cells, six weeks of
 * seven. CreateCalendar refills them for the month in _dateTime whenever the data, the date or the
 * month changes. Each refill marks every day by its image's state, sizes the container to the
 * weeks actually used and raises EvSizeChanged with the new full height. Show, Hide and
 * OnListScrolled share the closed flag and move the container's height between paddingBottom
 * (collapsed) and that full height. Cell clicks are passed on through EvClicked.
 */
using Briralix.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
	public class CalendarController : MonoBehaviour
	{
		public Action<float> EvSizeChanged;
		public Action<DateTime> EvClicked;

		/// <summary>
		/// Six rows of seven cells, enough for any month whatever weekday it starts on.
		/// </summary>
		private const int _totalDateNum = 42;

		public List<CalendarDateItem> _dateItems = new List<CalendarDateItem>();
		public List<Text> _dayLabels = new List<Text>();

		public GameObject openCalendarButton;
		public Button nextMonthButton;
		public Button prevMonthButton;
		public RectTransform daysRT;
		public RectTransform monthContainerRT;
		public GridLayoutGroup grid;
		public float paddingBottom;
		public Text _yearNumText;
		public Text _monthNumText;
		public UIRectTransformTweenScale sizeTween;
		public Image monthBG;
		public Color incompleteMonthColor;
		public Color completeMonthColor;

		public CalendarDateItem _item;

		private bool closed;
		private float height;
		private DateTime _dateTime;
		private DateTime _minDate;
		private DateTime _maxDate;

		private List<ImageModel> images = new List<ImageModel>();
		/// <summary>
		/// Indexed by day of month 1 to 31, so slot 0 stays unused; refilled by PrepareMonthImages
		/// for the month shown.
		/// </summary>
		private ImageModel[] monthImages = new ImageModel[32];

		[Inject]
		private readonly RuntimeGameConfig _runtimeGameConfig;

		[Inject]
		private readonly LocalizationManager _localizationManager;

		public float Height { get { return height; } }
		public float VisibleHeight { get { return monthContainerRT.sizeDelta.y; } }
		public bool Opened { get { return !closed; } }

		private void Awake()
		{
			nextMonthButton.onClick.AddListener(MonthNext);
			prevMonthButton.onClick.AddListener(MonthPrev);

			// The template cell becomes the first of the 42, and the loop clones the other 41
			// under the same parent, so grid order matches list order.
			_dateItems.Clear();
			_dateItems.Add(_item);

			_item.EvClicked += OnDateItemClick;
			for(int i = 1; i < _totalDateNum; i++)
			{
				var item = Instantiate(_item, _item.transform.parent);
				item.EvClicked += OnDateItemClick;
				item.name = $"Item{i+1}";

				_dateItems.Add(item);
			}

			_dateTime = DateTime.Now;
			_minDate = new DateTime(1, 1, 1);

			SetDays();
			CreateCalendar();

			closed = false;

			// closed is false here, so Hide runs and collapses, then Show runs and snaps the
			// container to the computed height with the open button hidden.
			Hide(false);
			Show(false);
		}

		public void SetData(List<ImageModel> images)
		{
			if(images.Count == 0)
				return;

			// The list is read as newest first: the last image's date becomes the earliest
			// reachable month and the first image's date the latest.
			SetResctrictions(images.Last().DailyDate, images.First().DailyDate);

			this.images = images;

			CreateCalendar();

			closed = false;

			Hide(false);
			Show(false);
		}

		public void SetDate(DateTime date)
		{
			_dateTime = date;
			CreateCalendar();
		}

		public void Show(bool withAnimation = false)
		{
			if(!closed) return;
			closed = false;

			if(withAnimation)
			{
				sizeTween.SetFinishValue(new Vector2(monthContainerRT.sizeDelta.x, height));
				sizeTween.Reset();
				sizeTween.Play(true, null, () => {
					closed = false;
					openCalendarButton.SetActive(false);

				});
			}
			else
				monthContainerRT.sizeDelta = new Vector2(monthContainerRT.sizeDelta.x, height);

			openCalendarButton.SetActive(false);
		}

		public void Hide(bool withAnimation = false)
		{
			if(closed) return;
			closed = true;

			if(withAnimation)
			{
				sizeTween.SetFinishValue(new Vector2(monthContainerRT.sizeDelta.x, paddingBottom));
				sizeTween.Reset();
				sizeTween.Play(true, null, () => {
					closed = true;
					openCalendarButton.SetActive(true);
				});
			}
			else
				monthContainerRT.sizeDelta = new Vector2(monthContainerRT.sizeDelta.x, paddingBottom);

			openCalendarButton.SetActive(true);
		}

		public void MonthPrev()
		{
			// Stops at the earliest allowed month; the MinValue/MaxValue check keeps AddMonths
			// from leaving the DateTime range, where it throws.
			if((_dateTime.Year == _minDate.Year && _dateTime.Month == _minDate.Month) ||
				(_dateTime == DateTime.MinValue || _dateTime == DateTime.MaxValue)) return;
			_dateTime = _dateTime.AddMonths(-1);
			CreateCalendar();
		}
		public void MonthNext()
		{
			if((_dateTime.Year == _maxDate.Year && _dateTime.Month == _maxDate.Month) ||
				(_dateTime == DateTime.MinValue || _dateTime == DateTime.MaxValue)) return;
			_dateTime = _dateTime.AddMonths(1);
			CreateCalendar();
		}

		protected void OnDateItemClick(DateTime date) { AdvancedMethods.SafeInvoke(EvClicked, date); }

		protected void SetDays()
		{
			// Label i gets key day_N with N = (i + first weekday) % 7 in DayOfWeek numbering
			// (Sunday = 0); with Monday first, label 0 reads day_1 and label 6 reads day_0.
			int daysOffset = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

			for(int i = 0; i < _dayLabels.Count; i++)
			{
				var day = string.Format("day_{0}", (i + daysOffset) % 7);
				_dayLabels[i].text = _localizationManager.GetValue(day);
			}
		}

		protected void SetResctrictions(DateTime minDate, DateTime maxDate)
		{
			_minDate = minDate;
			_maxDate = maxDate;
		}

		private void CreateCalendar()
		{
			bool completed = true;

			PrepareMonthImages();

			int visibleDates = _totalDateNum;
			// dateStart is the first of the month, and currentDayNum counts the blank cells before
			// it: a Wednesday (3) start with Monday (1) first gives 2, while a Sunday start gives
			// -1, wrapped to 6.
			var dateStart = _dateTime.AddDays(-(_dateTime.Day - 1));
			DayOfWeek dayOfWeek = dateStart.DayOfWeek;
			int currentDayNum = (int)dayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

			if(currentDayNum < 0) currentDayNum += 7;

			int visibleDays = 1;
			for(int i = 0; i < _totalDateNum; i++)
			{
				_dateItems[i].gameObject.SetActive(true);

				// Cells before the first day keep their object active but hide text and
				// background, so they still hold their grid slot; cells past the month end are
				// deactivated, dropping out of the layout and out of visibleDates.
				if(i >= currentDayNum)
				{
					DateTime date = dateStart.AddDays(visibleDays - 1);
					_dateItems[i].SetActive(true);

					if(date.Month == dateStart.Month)
					{
						// A day without an image is unavailable, which the cell ignores on click;
						// otherwise premium shows locked, then completed, in progress or
						// untouched. Any started or untouched day clears completed.
						if(monthImages[visibleDays] == null)
						{
							_dateItems[i].SetData(visibleDays, CalendarDateItem.States.unavailable);
						}
						else
						{
							if(monthImages[visibleDays].Premium)
							{
								_dateItems[i].SetData(monthImages[visibleDays].DailyDate, CalendarDateItem.States.locked);
							}
							else
							{
								if(_runtimeGameConfig.IsImageCompleted(monthImages[visibleDays].Key))
								{
									_dateItems[i].SetData(monthImages[visibleDays].DailyDate, CalendarDateItem.States.finished);
								}
								else if(_runtimeGameConfig.IsImageInprogress(monthImages[visibleDays].Key))
								{
									_dateItems[i].SetData(monthImages[visibleDays].DailyDate, CalendarDateItem.States.started);
									completed = false;
								}
								else
								{
									_dateItems[i].SetData(monthImages[visibleDays].DailyDate, CalendarDateItem.States.unlocked);
									completed = false;
								}
							}
						}

						visibleDays++;
					}
					else
					{
						_dateItems[i].gameObject.SetActive(false);
						visibleDates--;
					}
				}
				else
				{
					_dateItems[i].SetActive(false);
				}
			}

			monthBG.color = completed ? completeMonthColor : incompleteMonthColor;

			// Rows = ceil(visible cells / 7): a 30-day month with 2 leading blanks has 32 visible
			// cells, giving 5 rows.
			UpdateSize(Mathf.CeilToInt((float)visibleDates / 7));

			if(_yearNumText != null) _yearNumText.text = _dateTime.Year.ToString();
			if(_monthNumText != null) _monthNumText.text = LocalizationManager.Instance.GetValue(GetMonthName(_dateTime.Month));

			UpdateMonthButtons();
		}

		protected void PrepareMonthImages()
		{
			for(int i = 0; i < monthImages.Length; i++)
			{
				monthImages[i] = null;
			}

			var imagesOfMonth = images.Where(i => i.DailyDate.Year == _dateTime.Year && i.DailyDate.Month == _dateTime.Month).ToList();

			foreach(var image in imagesOfMonth)
			{
				monthImages[image.DailyDate.Day] = image;
			}
		}

		protected string GetMonthName(int month)
		{
			// Pads to two digits: 3 gives month_03, 11 gives month_11.
			if(month < 10)
				return "month_0" + month.ToString();
			return "month_" + month.ToString();
		}

		protected void UpdateSize(int visibleWeeksAmount)
		{
			var lastHeight = height;
			// Full height is the weekday header, plus one grid row per visible week, plus the
			// bottom padding.
			height = daysRT.rect.height + visibleWeeksAmount * grid.cellSize.y + paddingBottom;

			// Resizes only when open and still at the old full height, so a container partly
			// collapsed by scrolling keeps its size.
			if(Opened && lastHeight == monthContainerRT.sizeDelta.y)
				monthContainerRT.sizeDelta = new Vector2(monthContainerRT.sizeDelta.x, height);

			AdvancedMethods.SafeInvoke(EvSizeChanged, height);
		}

		protected void UpdateMonthButtons()
		{
			prevMonthButton.gameObject.SetActive(!((_dateTime.Year == _minDate.Year) && (_dateTime.Month == _minDate.Month)));
			nextMonthButton.gameObject.SetActive(!((_dateTime.Year == _maxDate.Year) && (_dateTime.Month == _maxDate.Month)));
		}

		public void OnListScrolled(float delta, float containerPosition)
		{
			// While open, the scroll delta moves the height within [paddingBottom, full height].
			// At the list top (position <= 0) it is fully expanded, and within 5 units of
			// collapsed it hides.
			if(!closed)
			{
				var height = monthContainerRT.sizeDelta.y;

				height += delta;
				height = Mathf.Clamp(height, paddingBottom, this.height);

				if(containerPosition <= 0f)
					height = this.height;

				monthContainerRT.sizeDelta = new Vector2(monthContainerRT.sizeDelta.x, height);

				if(height <= paddingBottom + 5f) Hide();
			}
			else if(closed && containerPosition < (height - paddingBottom) * 0.9f && containerPosition >= -0.01f)
			{
				// When closed and scrolled between the top and 90% of the collapsible range, it
				// reopens partly, to full height minus the scroll position.
				monthContainerRT.sizeDelta = new Vector2(
					monthContainerRT.sizeDelta.x,
					Mathf.Clamp(height - containerPosition, paddingBottom, height));

				closed = false;
				openCalendarButton.SetActive(false);
			}
		}
	}
}
