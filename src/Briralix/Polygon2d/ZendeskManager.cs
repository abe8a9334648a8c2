using UnityEngine;
using Zenject;
using ZendeskSDK;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Support desk front: the first instance sets up the Zendesk SDK with the configured domain
    /// and keys as an anonymous user and survives scene loads; the settings page opens the help
    /// center or a new request, and a support notification opens the request list.
    /// </summary>
    public class ZendeskManager : MonoBehaviour, IInitializable
    {
        [Inject]
        private readonly GameConfig _gameConfig;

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
