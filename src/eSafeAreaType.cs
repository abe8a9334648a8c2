/// <summary>
/// Two members: the tall variant is 0 and the wide variant is 1.
/// </summary>
public enum eSafeAreaType
{
	IPHONE_X_TALL,
	IPHONE_X_WIDE
}
