/*
 * Closes a panel by sending it a message named by _closeMethod, "Close" by default.
 */
using UnityEngine;

public class UIPressBackToClose : UIPressBackToAction
{
     [SerializeField]
     private GameObject _panel;

    [SerializeField]
    private string _closeMethod = "Close";

    protected override void OnClick()
    {
        if (_panel != null)
        {
            // SendMessage calls the method on every component of _panel that defines it, and logs
            // an error if none does.
            _panel.SendMessage(_closeMethod);
        }
    }
}
