/// <summary>
/// Three permission states: NotDetermined, Denied and Authorized, numbered 0 to 2.
/// </summary>
public enum OSNotificationPermission
{
	NotDetermined,
	Denied,
	Authorized
}
