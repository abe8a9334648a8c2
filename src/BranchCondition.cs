/// <summary>
/// Nine condition values, OTHER first at 0 and NONE last at 8.
/// </summary>
public enum BranchCondition
{
	OTHER,
	NEW,
	GOOD,
	FAIR,
	POOR,
	USED,
	REFURBISHED,
	EXCELLENT,
	NONE
}
