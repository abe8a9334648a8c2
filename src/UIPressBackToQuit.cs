/*
 * Quits the application on the back action; Application.Quit is ignored in the Editor.
 */
using UnityEngine;

public class UIPressBackToQuit : UIPressBackToAction
{
    protected override void OnClick()
    {
        Application.Quit();
    }
}
