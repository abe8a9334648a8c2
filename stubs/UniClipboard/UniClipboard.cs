// Stand-in for the UniClipboard plugin (global UniClipboard): the device clipboard is a static string a test can read back (UniClipboard.Text).
public static class UniClipboard
{
	public static string Text { get; private set; } = string.Empty;

	public static void SetText(string text)
	{
		Text = text;
	}
}
