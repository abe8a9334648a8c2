/*
 * Quits the application when the inherited back-press rule fires.
 */
using UnityEngine;

namespace Briralix
{
    public class UIPressBackToQuit : UIPressBackToAction
    {
        protected override void OnClick()
        {
            Application.Quit();
        }
    }
}
