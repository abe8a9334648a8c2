// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions): ScrollRectEx, a ScrollRect kind; callers only name its type.
namespace UnityEngine.UI.Extensions
{
	public class ScrollRectEx : ScrollRect
	{
	}
}
