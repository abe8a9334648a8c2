// Stand-in for the Mobile Native Popups plugin (global MNPopup, MNRateUsPopup): a shown popup is logged and waits in Showing until the player
// answers it (Press(buttonTitle) / Dismiss(); also Rate() / Remind() / Decline() for MNRateUsPopup), which calls the listeners the code added.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MNPopup
{
	public static readonly List<MNPopup> Showing = new List<MNPopup>();

	public readonly string Title;
	public readonly string Message;
	public readonly List<KeyValuePair<string, Action>> Actions = new List<KeyValuePair<string, Action>>();
	private Action _dismissed;

	public MNPopup(string title, string message)
	{
		Title = title;
		Message = message;
	}

	public void AddAction(string title, Action callback)
	{
		Actions.Add(new KeyValuePair<string, Action>(title, callback));
	}

	public void AddDismissListener(Action callback)
	{
		_dismissed += callback;
	}

	public void Show()
	{
		Showing.Add(this);
		Debug.Log("MNPopup: " + this);
	}

	/// Presses the button of that title, if the popup has one.
	public bool Press(string buttonTitle)
	{
		int index = Actions.FindIndex(a => a.Key == buttonTitle);
		if (index < 0)
		{
			return false;
		}
		Showing.Remove(this);
		Actions[index].Value?.Invoke();
		return true;
	}

	public void Dismiss()
	{
		Showing.Remove(this);
		_dismissed?.Invoke();
	}

	public override string ToString()
	{
		return "\"" + Title + "\" \"" + Message + "\" [" + string.Join(", ", Actions.Select(a => a.Key)) + "]";
	}
}

public class MNRateUsPopup
{
	public static readonly List<MNRateUsPopup> Showing = new List<MNRateUsPopup>();

	public readonly string Title;
	public readonly string Message;
	public readonly string RemindButton;
	public readonly string RateButton;
	public readonly string DeclineButton;
	public string AndroidAppUrl { get; private set; }
	private Action _remind;
	private Action _rate;
	private Action _decline;
	private Action _dismissed;

	public MNRateUsPopup(string title, string message, string remindButton, string rateButton, string declineButton)
	{
		Title = title;
		Message = message;
		RemindButton = remindButton;
		RateButton = rateButton;
		DeclineButton = declineButton;
	}

	public void SetAndroidAppUrl(string url)
	{
		AndroidAppUrl = url;
	}

	public void AddRemindListener(Action callback)
	{
		_remind += callback;
	}

	public void AddRateUsListener(Action callback)
	{
		_rate += callback;
	}

	public void AddDeclineListener(Action callback)
	{
		_decline += callback;
	}

	public void AddDismissListener(Action callback)
	{
		_dismissed += callback;
	}

	public void Show()
	{
		Showing.Add(this);
		Debug.Log("MNRateUsPopup: " + this);
	}

	/// Presses the button of that title (Remind, Rate or Decline), if it is one of the three.
	public bool Press(string buttonTitle)
	{
		Action answer = buttonTitle == RemindButton ? Remind : buttonTitle == RateButton ? Rate : buttonTitle == DeclineButton ? Decline : null;
		answer?.Invoke();
		return answer != null;
	}

	public void Rate()
	{
		Showing.Remove(this);
		Application.OpenURL(AndroidAppUrl);
		_rate?.Invoke();
	}

	public void Remind()
	{
		Showing.Remove(this);
		_remind?.Invoke();
	}

	public void Decline()
	{
		Showing.Remove(this);
		_decline?.Invoke();
	}

	public void Dismiss()
	{
		Showing.Remove(this);
		_dismissed?.Invoke();
	}

	public override string ToString()
	{
		return "\"" + Title + "\" \"" + Message + "\" [" + RemindButton + ", " + RateButton + ", " + DeclineButton + "]";
	}
}
