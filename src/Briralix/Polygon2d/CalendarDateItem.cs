/*
 * One calendar cell. SetData stores the state, shows the day number and takes sprite, background
 * colour and text colour from stateParams at the enum's index, so the list needs one entry per
 * state in enum order. Clicks raise EvClicked with the stored date in every state but unavailable.
 * SetActive toggles only the text and background, leaving the cell itself in the layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
	/// <summary>
	/// Item of calendar day
	/// </summary>

	public class CalendarDateItem : MonoBehaviour
	{
		public Action<DateTime> EvClicked;

		[Serializable]
		public class StateParams
		{
			public string name;
			public Sprite sprite;
			public Color spriteColor;
			public Color textColor;
		}

		public enum States
		{
			unlocked,
			started,
			finished,
			locked,
			unavailable
		}

		[SerializeField]
		protected Text date;
		[SerializeField]
		protected Image bg;
		[SerializeField]
		protected List<StateParams> stateParams = new List<StateParams>();
		[SerializeField]
		protected Button _button;

		private DateTime itemDate;
		private States state;

		private void Awake()
		{
			_button.onClick.AddListener(OnDateItemClick);
		}

		private void OnDateItemClick()
		{
			if(state == States.unavailable) return;
			AdvancedMethods.SafeInvoke(EvClicked, itemDate);
		}

		public void SetActive(bool value)
		{
			date.gameObject.SetActive(value);
			bg.gameObject.SetActive(value);
		}

		/// <summary>
		/// Keeps the full date for click events, then styles the cell by its day number.
		/// </summary>
		public void SetData(DateTime date, States state)
		{
			itemDate = date;
			SetData(itemDate.Day, state);
		}

		public void SetData(int day, States state)
		{
			this.state = state;
			gameObject.SetActive(true);
			SetActive(true);

			date.text = day.ToString();
			bg.sprite = stateParams[(int)state].sprite;
			bg.color = stateParams[(int)state].spriteColor;
			date.color = stateParams[(int)state].textColor;
		}
	}
}
