using System.Collections.Generic;
using Zenject;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Starts the Branch session once; Branch events are sent only after the session has started
    /// without an error.
    /// </summary>
    public class BranchManager : IInitializable
    {
        private static BranchManager _instance;

        public static BranchManager Instance => _instance ??= new BranchManager();

        public static bool IsComplete;

        private static bool _initializing;

        public void Initialize()
        {
            if (IsComplete || _initializing)
            {
                return;
            }

            _initializing = true;
            Branch.initSession((Dictionary<string, object> parameters, string error) =>
            {
                _initializing = false;
                IsComplete = string.IsNullOrEmpty(error);
                DebugManager.LogFormat("Branch initSession: {0}", IsComplete ? "ok" : error);
            });
        }
    }
}
