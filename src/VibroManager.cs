/*
 * Triggers the light vibration only when the VibrationRight setting is on, and the heavy vibration
 * only when VibrationWrong is on.
 */
using Zenject;
using Briralix.Polygon2d;

public class VibroManager
{
    [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;

    public void PlayVibroLight()
    {
        if (_runtimeGameConfig.Settings.VibrationRight)
        {
            VibroWrapper.PlayVibroLight();
        }
    }

    public void PlayVibroHeavy()
    {
        if (_runtimeGameConfig.Settings.VibrationWrong)
        {
            VibroWrapper.PlayVibroHeavy();
        }
    }
}
