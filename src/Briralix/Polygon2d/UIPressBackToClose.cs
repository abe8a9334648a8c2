/*
 * On a back action, sends the configured method name, Close by default, to the assigned panel;
 * with no panel set it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class UIPressBackToClose : UIPressBackToAction
    {
        protected override void OnClick()
        {
            if (_panel != null)
            {
                _panel.SendMessage(_closeMethod);
            }
        }

        [SerializeField] GameObject _panel = null;
        [SerializeField] string _closeMethod = "Close"; 
    }
}
