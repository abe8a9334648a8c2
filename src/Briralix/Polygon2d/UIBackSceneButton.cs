/*
 * A back-style button whose click returns to the previous scene through the injected SceneLoader.
 */
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIBackSceneButton : UIPressBackToAction
    {
        [Inject] readonly SceneLoader _sceneLoader = null;

        protected override void OnClick()
        {
            _sceneLoader.BackToPreviousScene();
        }
    }
}
