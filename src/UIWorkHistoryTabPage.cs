/*
 * Work history tab page that brackets its show and hide with drag signals for the work history
 * image list. It fires a start signal before showing, and an end signal when the first tween
 * reports completion in either direction.
 */
using UnityEngine;

using Zenject;
using Briralix.Polygon2d;

public class UIWorkHistoryTabPage : UIMainTabPage
{
    #region Injection

    [Inject]
    private readonly SignalBus _signalBus;

    #endregion //Injection

    #region Public properties and methods

    public override void Deactivate()
    {
        base.Deactivate();
    }
    public override void Activate()
    {
        // Fired before base.Activate, so the start signal comes before the grid is enabled.
        _signalBus.Fire(new OnUIImageListStartDragSignal(GameEnums.ImageListMode.WorkHistory.ToString()));
        base.Activate();
    }

    #endregion //Public properties and methods

    #region Private properties and methods

    protected override void OnStatusChanged(bool status)
    {
        base.OnStatusChanged(status);
        _signalBus.Fire(new OnUIImageListEndDragSignal(GameEnums.ImageListMode.WorkHistory.ToString()));
    }
    #endregion //Private properties and methods
}
