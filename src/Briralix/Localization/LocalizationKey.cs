namespace Briralix.Localization
{
    /// <summary>
    /// Keys of the localized texts. LocalizationManager looks a key up by its name, so each name
    /// is the key used in the localization data.
    /// </summary>
    public enum LocalizationKey
    {
        // Common
        ok,
        Ok,
        OK,
        Ok_Button_Name,
        Cancel,
        Error,
        RESULTS,
        COMMON_MESSAGE_TITLE,
        YES_BTN_TOGGLE,
        NO_BTN_TOGGLE,
        app_title,

        // Internet
        no_internet_title,
        no_internet_message,
        no_internet_ads_title,
        no_internet_ads_message,
        INTERNET_ERROR_HEADER,
        INTERNET_ERROR_TEXT,
        CONNECTION_NO_INTERNET_RESULT,
        popup_network_connection_header,
        popup_network_connection_message,
        popup_network_connection_positive,
        popup_skip,

        // Boosters
        magic_wand,
        magic_wand_descr,
        all_in,
        all_in_descr,
        hint,
        hint_descr,

        // Library and viewer
        bonuses,
        new_images,
        popular,
        cheer_texts,
        ImageLoadErrorMessage,

        // Music
        Music_Locked_Music,
        Error_Media_Text,
        Unlock_Manager_Message_4,

        // Sharing
        share_app,
        LOBBY_SHARE_TEXT,
        ChooseSharingType,
        Photo,
        Video,
        sharing_menu_title_already_started,
        sharing_menu_title_finish_coloring,
        sharing_menu_title_complete_image,
        sharing_menu_title_share_image,
        sharing_share_subject,
        sharing_share_message,

        // Rate us
        rate_us_popup_title,
        rate_us_popup_text,
        rate_us_popup_remind,
        rate_us_popup_ok,
        rate_us_popup_no,

        // Cloud
        CLOUD_REMIND_TITLE,
        CLOUD_REMIND,

        // Local pushes
        months,
        dont_leave_key,
        my_works_missing,

        // Paid banners (the banner prefab's texts)
        paid_banner_trial
    }
}
