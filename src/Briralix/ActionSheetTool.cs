using System;
using UnityEngine;
using Briralix.Localization;

namespace Briralix
{
    public class ActionSheetTool : MonoBehaviour
    {
        private static ActionSheetTool s_instance;
        private static Action<ActionSheetResult> Callback;

        private static void CreateInstance()
        {
            if (s_instance == null)
            {
                var gameObject    = new GameObject("ActionSheetTool");
                s_instance        = gameObject.AddComponent<ActionSheetTool>();
                DontDestroyOnLoad(gameObject);
            }
        }

        public static void ShowSharePhotoVideoActionSheet(Action<ActionSheetResult> callback)
        {
            CreateInstance();
            Callback = callback;

            var localizationManager = LocalizationManager.Instance;

#if UNITY_ANDROID
            AndroidJavaClass jc = new AndroidJavaClass("io.briralix.pixel.dialogplugin.DialogPlugin");
            jc.CallStatic("ShowActionSheet", localizationManager.GetValue(LocalizationKey.ChooseSharingType), 3,
                new string[]
                {
                    localizationManager.GetValue(LocalizationKey.Photo), localizationManager.GetValue(LocalizationKey.Video),
                    localizationManager.GetValue(LocalizationKey.Cancel)
                },
                s_instance.name, nameof(SharePhotoVideoActionSheetCallbackHandler));
#elif UNITY_IOS
        ActionSheetPluginHelper.ShowSharePhotoVideoActionSheet(s_instance.name,
            nameof(SharePhotoVideoActionSheetCallbackHandler),
            localizationManager.GetValue(LocalizationKey.Cancel),
            new[]
            {
                localizationManager.GetValue(LocalizationKey.Photo),
                localizationManager.GetValue(LocalizationKey.Video)
            });
#endif
        }

        public void SharePhotoVideoActionSheetCallbackHandler(string buttonIndex)
        {
            switch (buttonIndex)
            {
                case "0":
                    AdvancedMethods.SafeInvoke(Callback, ActionSheetResult.Photo);
                    break;
                case "1":
                    AdvancedMethods.SafeInvoke(Callback, ActionSheetResult.Video);
                    break;
                default:
                    AdvancedMethods.SafeInvoke(Callback, ActionSheetResult.Cancel);
                    break;
            }
        }

        public static void ForceClose()
        {
            AdvancedMethods.SafeInvoke(Callback, ActionSheetResult.Cancel);
        }
    }
}
