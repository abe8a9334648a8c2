using Zenject;

/// <summary>
/// UIImageList with preview.
/// </summary>
public class UIPreviewImageList : UIImageList
{
}
