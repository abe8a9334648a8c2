/*
 * Back action that returns to the previous scene through the injected SceneLoader.
 */
using Zenject;

public class UIBackSceneButton : UIPressBackToAction
{
    [Inject]
    private readonly SceneLoader _sceneLoader;

    protected override void OnClick()
    {
        _sceneLoader.BackToPreviousScene();
    }
}
