/*
 * Back-press handler that closes the music menu first, otherwise the sharing menu, and only when
 * neither is open saves data and then ends the viewer.
 */
using Zenject;
using Briralix;
using Briralix.Polygon2d;

public class UISaveBeforeBackButton : UIPressBackToAction
{
	[Inject] private readonly UISharingMenu _sharingMenu;
	[Inject] private readonly UIMusicMenu   _musicMenu;
	[Inject] private readonly SignalBus     _signalBus;

	protected override void OnClick()
	{
		if (_musicMenu.HasClose)
		{
			_musicMenu.Close();
		}
		else if (_sharingMenu.HasClose)
		{
			_sharingMenu.Close(false);
		}
		else
		{
			_signalBus.Fire(new SaveDataSignal(() =>
			{
				_signalBus.Fire<EndViewerSignal>();
			}, true));
		}
	}
}
