using UnityEngine;
using Zenject;
using ZendeskSDK;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Support desk front: the first instance sets up the Zendesk SDK with the configured domain
    /// and keys as an anonymous user and survives scene loads; each scene's settings page gets the
    /// count of unread replies and opens the help center or a new request, and a support
    /// notification opens the request list.
    /// </summary>
    public class ZendeskManager : MonoBehaviour, IInitializable
    {
        [Inject]
        private readonly GameConfig _gameConfig;

        [Inject]
        private readonly SignalBus _signalBus;

        private static ZendeskManager _instance;

        public static ZendeskManager Instance => _instance;

        public void Initialize()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);

                ZDKConfig.Initialize(gameObject, _gameConfig.ZendeskDomain, _gameConfig.ZendeskApplicationId, _gameConfig.ZendeskClientId);
                ZDKConfig.AuthenticateAnonymousIdentity();
            }

            // The settings page's badge counts the desk's replies not read yet.
            ZDKRequests.GetUnreadReplies(count => _signalBus.Fire(new OnZendeskMessageCountUpdateSignal(count)));
        }

        public void ContactUs()
        {
            ZDKRequests.ShowRequestCreation();
        }

        public void OpenHelp()
        {
            ZDKHelpCenter.ShowHelpCenter();
        }

        public static void ShowAllRequestStatic()
        {
            ZDKRequests.ShowRequestList();
        }
    }
}
