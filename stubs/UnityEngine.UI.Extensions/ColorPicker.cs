// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions.ColorPicker): the colour picker's namespace, which a caller imports; only its colour channel list.
namespace UnityEngine.UI.Extensions.ColorPicker
{
	public enum ColorValues
	{
		R,
		G,
		B,
		A,
		Hue,
		Saturation,
		Value
	}
}
