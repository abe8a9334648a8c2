/// <summary>
/// Four choices, valued 0 to 3, named for Unity's Awake, Start, Update and FixedUpdate.
/// </summary>
public enum eAreaUpdateTiming
{
	onAwake,
	onStart,
	onUpdate,
	onFixedUpdate
}
