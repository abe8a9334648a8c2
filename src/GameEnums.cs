/// <summary>
/// Every enum here is byte-backed, so values must stay within 0 to 255.
/// </summary>
[System.Serializable]
public static class GameEnums
{
	public enum AuthStatus : byte
	{
		None,
		/// <summary>
		// Login failed, the offline login used
		/// </summary>
		Offline,
		/// <summary>
		// The Anonymous login is succeed
		/// </summary>
		Anonymous
	}

	/// <summary>
	// Placement of banners in application
	/// </summary>
	public enum BannerPlacements : byte
	{
		main_screen,
		premium_image,
		boosters,
		musics,
		watermark,
		unlimited_booster,
		/// <summary>
		/// Value 6 is skipped. tutorial_next is 7 and the members after it are 8, 9 and 10.
		/// </summary>
		tutorial_next = 7,
		after_gdpr,
		top_banner,
		promo_store_item,
		restart_image
	}

	public enum DatabaseStatus : byte
	{
		None,

		/// <summary>
		// The internet is unavailable
		/// </summary>
		Offline,

		/// <summary>
		// The database not available, but the internet works
		/// </summary>
		Connectivity,

		/// <summary>
		// The internet and database work properly
		/// </summary>
		Connected
	}
	public enum DevicePower : byte
	{
		NONE,
		/// <summary>
		/// Value 1 has no name.
		/// </summary>
		LOW = 2,
		MEDIUM = 3,
		HIGHT = 4
	}
	public enum Events : byte
	{
		/// <summary>
		/// Numbering starts at 1, so 0, the default, names no event.
		/// </summary>
		avg_inter_shown = 1,
		avg_reward_success,
		avg_ad_shown,
		avg_time,
		reward_success_d0,
		inter_shown_d0
	}
	public enum FileDownloadPriority : byte
	{
		Asset,
		TopBanner,
		Preview,
		Audio,
		Image,
		Cache
	}
	public enum Fonts : byte
	{
		NORMAL,
		BOLD,
		MEDIUM,
		REGULAR,
		LIGHT
	}

	/// <summary>
	// The configuration keys of settings file
	/// </summary>
	public enum GameConfigs : byte
	{
		bundle_path,
		/// <summary>
		/// Gaps are explicit, and implicit members count on from the previous one, e.g. db_images
		/// is 14 and db_top_banners is 27.
		/// </summary>
		screenshots_path = 3,
		screenshots_default,
		screenshots_user,
		camera_translate_speed,
		storage_musics = 8,
		data_path,
		db_localization = 11,
		db_categories = 13,
		db_images,
		db_paid_items = 17,
		db_musics = 19,
		db_versions,
		db_our_games,
		db_servers,
		db_collections,
		db_events,
		db_pushes,
		db_news,
		db_top_banners,
		saves_path = 30,
		top_banners_path,
		tutorial_image = 51,
		export_path,
		CloudTestId
	}
	public enum ImageColoringMode : byte
	{
		Coloring = 1,
		Continue,
		Restart,
		GenerateScreen
	}
	/// <summary>
	// Images sources
	/// </summary>
	public enum ImageListMode : byte
	{
		None,
		Categories,
		Collections,
		WorkHistory,
		Tutorial,
		Images,
		OurGames,
		NewImages,
		CategoryImages,
		Populars,
		Daily,
		WinScreen,
		News,
		Bonuses
	}
	public enum Layers : byte
	{
		UI,
		Meshes,
		Default,
		Image,
		Borders
	}
	public enum LocalNotificationTimeType : byte
	{
		Today = 1,
		FirstStart
	}
	public enum MainMenuTabs : byte
	{
		None,
		Library,
		MyWorks,
		Daily,
		News,
		Settings
	}
	public enum PaidItemsTimeType : byte
	{
		/// <summary>
		/// Free7Days to Year are 1 to 4. The PaymentKeys members for the same periods are 2 to 5,
		/// one higher.
		/// </summary>
		Free7Days = 1,
		Week,
		Month,
		Year,
		Other,
		Day
	}
	public enum PaymentKeys : byte
	{
		None,
		Free7Days = 2,
		Paid1Week,
		Paid1Month,
		Paid1Year
	}

	/// <summary>
	// This last word means target platform
	// "_iphone" = target iOS and phone device
	// "_ipad" = target iOS and tablet device
	// "_phone" = target android and phone device
	// "_tablet" = target android and tablet device
	// 
	// The title of placements maps to title of ad networks placements (mas title of placement limits to 64 characters)
	// Rewarded placements suffixes use by banners (original placements need to isolate the rewarded of false inter-video)
	/// </summary>
	public enum Placements : byte
	{
		/// <summary>
		/// Android members are 0 to 9 and iOS members 10 to 19, so each iOS placement is its
		/// Android value plus 10. The booster rewards keep the same rule, 28 and 29 against 38 and
		/// 39. Phone values are even and tablet values odd.
		/// </summary>
		Banner_phone,
		Banner_tablet,
		InterGameStart_phone,
		InterGameStart_tablet,
		InterGameLeft_phone,
		InterGameLeft_tablet,
		InterTap_phone,
		InterTap_tablet,
		Rewarded_phone,
		Rewarded_tablet,
		Rewarded_booster_phone = 28,
		Rewarded_booster_tablet,
		Banner_iphone = 10,
		Banner_ipad,
		InterGameStart_iphone,
		InterGameStart_ipad,
		InterGameLeft_iphone,
		InterGameLeft_ipad,
		InterTap_iphone,
		InterTap_ipad,
		Rewarded_iphone,
		Rewarded_ipad,
		Rewarded_booster_iphone = 38,
		Rewarded_booster_ipad
	}

	/// <summary>
	// The settings of application by remote config service
	/// </summary>
	public enum RemoteConfigs : byte
	{
		/// <summary>
		/// Numbering starts at 1 with gaps. Implicit runs count on from the last explicit value,
		/// e.g. uncompleted_image_notification_delay_hours is 70, so platform_store_name is 87.
		/// Inserting a member inside a run shifts every later value.
		/// </summary>
		complete_images_for_unlock_music = 1,
		link_privacy_policy,
		mail_support,
		sharing_url,
		hashtag,
		no_reward_screen = 11,
		booster_unlock_reward_limit_per_day,
		image_unlock_reward_limit_per_day,
		hat_booster_activate_percents = 15,
		daily_reward_time,
		daily_reward_notification_time,
		daily_reward_min_boosters,
		daily_reward_max_boosters,
		daily_reward_min_count,
		daily_reward_max_count,
		daily_reward_boosters,
		images_before_show_hat_window = 36,
		show_canceled_unlimited_boosters_banner_per_day = 38,
		symbol_enabled_color = 43,
		borders_full_color,
		borders_lite_color,
		tutor_next_image_banner,
		check_device_power,
		hide_top_free_banner,
		disable_auto_show_top_free_banner,
		boosters_rewarded_count,
		disable_ads,
		disable_video_record,
		show_native_review,
		highlight_delay,
		highlight_pulse_count,
		numbers_opacity_light,
		numbers_opacity_dark,
		numbers_opacity_active,
		numbers_opacity_white,
		shown_first_inter,
		ads_game_start_phone_placement,
		ads_game_start_tablet_placement,
		ads_game_left_phone_placement,
		ads_game_left_tablet_placement,
		ads_game_start_type,
		ads_game_left_type,
		uncompleted_image_notification_delay_hours = 70,
		uncompleted_image_notification_max_hours,
		uncompleted_image_notification_min_hours,
		ads_white_screen_time,
		camera_ortho_zoom_speed,
		camera_ortho_zoom_speed_mouse,
		runtime_save_progress_timeout,
		camera_translate_speed,
		camera_translate_speed_mouse,
		find_more_link,
		cheer_number,
		cheer_element_number,
		cheer_element_time,
		use_unity_user_report,
		enable_green_mode_by_default_for_low_devices,
		disable_finish_animation,
		enable_image_progress,
		platform_store_name
	}
	public enum RewardType : byte
	{
		NONE,
		UNLOCK_IMAGE,
		GET_BOOSTER,
		FAKE_INTER
	}
	public enum Scenes : byte
	{
		Initialize,
		MainMenu,
		/// <summary>
		/// Viewer is 2, ProjectList 3 and ImageList 4.
		/// </summary>
		Viewer = 2,
		ProjectList,
		ImageList
	}
	/// <summary>
	// Menu statuses
	/// </summary>
	public enum SharingMenuStatus : byte
	{
		AlreadyStarted = 1,
		FinishColoring,
		CompleteImage,
		ShareImage,
		/// <summary>
		/// PremiumImage and GenerateScreen share the value 5. They compare equal, cannot both be
		/// case labels in one switch, and 5 turned back into text gives only one of the two names.
		/// </summary>
		PremiumImage = 5,
		GenerateScreen = 5
	}
	public enum Sounds : byte
	{
		Button = 1,
		SelectItem,
		SelectBuster,
		ColoringRight,
		ColoringWrong,
		OpenImage,
		CompleteColoring,
		PremiumSuccess,
		Switcher,
		/// <summary>
		/// Values 10 to 19 have no name, and Applause is 21.
		/// </summary>
		ThumbsUp = 20,
		Applause
	}
	/// <summary>
	// Items binded on this booster
	/// </summary>
	public enum SymbolItems : byte
	{
		Symbol,
		MagicWand,
		AllIn,
		Hint
	}
	public enum TopBannerType : byte
	{
		NONE,
		OPEN_BANNER,
		OPEN_IMAGE,
		UNLOCK_IMAGE,
		OPEN_LINK,
		DAILY
	}

	public enum TutorialAction : byte
	{
		Initialize,
		ZoomIn,
		ZoomOut,
		SymbolSelect,
		SymbolAction,
		MagicWardSelect,
		MagicWardAction,
		AllInSelect,
		AllInAction,
		Symbol2Select,
		SwitchNumberMode,
		UseHint,
		AutoZoomout
	}
	public enum UserPrefsKeys : byte
	{
		/// <summary>
		/// Keys count on from 1 in order, e.g. gdpr is 11 and cloud_sync_hint_need_images is 24. A
		/// key inserted mid-list shifts all later values.
		/// </summary>
		user_id = 1,
		/// <summary>
		// The key of last localization type
		/// </summary>
		localization_key,
		first_start,
		disable_rateus,
		zendesk_messages_count,
		skip_rateus,
		all_in_dialog_hide,
		daily_reward_count,
		hard_mode_start,
		notifications,
		gdpr,
		first_open_main_menu,
		last_assets_folder,
		onesignal,
		show_after_gdpr_banner,
		zendesk_prev_messages_count,
		first_initialize,
		apple_search_checked,
		lastUnlockedDailyKey,
		daily_badge_date,
		first_bonus_image,
		last_read_news,
		cloud_sync_hint,
		cloud_sync_hint_need_images,
		FirstOpenLogged,
		LastImageShowPremium,
		isBeginner,
		is_app_opened_firs_time_after_update,
		IsShowedTopFreePage,
		AdsDisabled,
		RateUsPopupIsShown
	}
}
