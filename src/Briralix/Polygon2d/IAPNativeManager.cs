namespace Briralix.Polygon2d
{
    /// <summary>
    /// Holds a product the store asked the app to offer at start (a purchase begun outside the
    /// app). None means there is nothing pending, so no banner is opened for it.
    /// </summary>
    public class IAPNativeManager
    {
        public enum DefaultProductType : byte
        {
            None
        }

        private static IAPNativeManager _instance;

        public static IAPNativeManager Instance => _instance ??= new IAPNativeManager();

        public static DefaultProductType DefaultProduct = DefaultProductType.None;
    }
}
