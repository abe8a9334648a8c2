namespace Briralix
{
    /// <summary>
    /// The button chosen in the share action sheet; any other answer counts as Cancel.
    /// </summary>
    public enum ActionSheetResult
    {
        Photo,
        Video,
        Cancel
    }
}
