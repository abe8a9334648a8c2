/*
 * Grants and shows a daily booster reward. CheckDailyReward compares the stored last reward time
 * with today: the first check only records the time, and later ones grant once a day plus
 * configured minutes have passed. A grant draws booster symbols by weight, adds their counts to
 * the runtime boosters, saves them, reschedules notifications, fills the matching reward items and
 * opens the banner. The get button may first turn both text scroll snaps to a second page before
 * closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
	public class UIDailyReward : UIScrollSnapBanner
	{
		[SerializeField]
		private Button _getButton;
		[SerializeField]
		private UIDailyRewardItem[] _rewardItems;
		[SerializeField]
		private ScrollSnapBase _textScrollSnap;
		[SerializeField]
		private ScrollSnapBase _buttonTextScrollSnap;
		[SerializeField]
		private IUITweener _backgroundTeener;

		[Inject]
		private readonly GameConfig _gameConfig;
		[Inject]
		private readonly RuntimeGameConfig _runtimeGameConfig;
		[Inject]
		private readonly UIBlackoutImage _blur;
		
		protected override void Awake()
		{
			base.Awake();

			_getButton.onClick.AddListener(OnGetButtonClick);

            OnOpen += OnOpenBanner;
            OnClose += OnCloseBanner;
		}

		public void CheckDailyReward()
		{
			// Subscribers get no daily reward; their pending local notifications are cleared
			// instead.
			if(iapManager.HasSubscription())
			{
				LocalPushesManager.ClearNotifications();
                return;
			}

			// Today is local midnight in UTC, and a grant sets the time to it, so this passes at
			// most once per local day.
			if(_runtimeGameConfig.UserData.LastDailyRewardTime < DateTime.Today.ToUniversalTime())
			{
				// An unset time only starts the cycle: it is set to today and saved, with no
				// reward.
				if(_runtimeGameConfig.UserData.LastDailyRewardTime <= DateTime.MinValue)
				{
					_runtimeGameConfig.UserData.LastDailyRewardTime = DateTime.Today.ToUniversalTime();
					_runtimeGameConfig.SaveUserData(true);

					_signalBus.Fire(new ReinitDailyNotificationsSignal());
				}
				else if(_runtimeGameConfig.UserData.LastDailyRewardTime.AddDays(1f).AddMinutes(_gameConfig.GetDailyRewardTime()) <= DateTime.UtcNow)
				{
					// Eligible once last time + 1 day + GetDailyRewardTime minutes has passed;
					// with 120 minutes, that is two hours after the next midnight. The time is
					// saved before the draw.
					_runtimeGameConfig.UserData.LastDailyRewardTime = DateTime.Today.ToUniversalTime();
					_runtimeGameConfig.SaveUserData(true);

					var rewardTable = _gameConfig.GetDailyRewardBoosters;

					if(rewardTable.Count > 0)
					{
						// Weights are sorted ascending. Each drawn symbol is removed from the
						// table, so no symbol is picked twice.
						rewardTable = rewardTable.OrderBy(i => i.Value).ToDictionary(i => i.Key, i => i.Value);
						var rewards = new Dictionary<GameEnums.SymbolItems, uint>();

						for(int i = 0; i < _gameConfig.GetDailyRewardMinBoosters && rewardTable.Count > 0; i++)
						{
							int maxRate = rewardTable.Values.Sum();
							GameEnums.SymbolItems symbol = GameEnums.SymbolItems.Symbol;

							// Weighted pick: random in [0, total) walks the table, subtracting
							// weights until one covers it. With {A:1, B:3, C:6}, random 3 skips A
							// (2 left) and takes B.
							do
							{
								int random = UnityEngine.Random.Range(0, maxRate);

								foreach(var item in rewardTable)
								{
									if(item.Value >= random)
									{
										symbol = item.Key;
										break;
									}
									else
									{
										random -= item.Value;
									}
								}
							}
							while(rewards.ContainsKey(symbol));

							if(rewardTable.ContainsKey(symbol))
							{
								int random = UnityEngine.Random.Range(_gameConfig.GetDailyRewardMinBoostersCount, _gameConfig.GetDailyRewardMaxBoostersCount + 1);

								if(random > 0)
								{
									rewards.Add(symbol, (uint)random);
								}

								rewardTable.Remove(symbol);
							}
						}

						// Adds up to max minus min extra symbols, drawing counts in [-max count,
						// max count]. Only positive counts are granted, but the symbol leaves the
						// table either way.
						for(int i = _gameConfig.GetDailyRewardMinBoosters; i < _gameConfig.GetDailyRewardMaxBoosters && rewardTable.Count > 0; i++)
						{
							int maxRate = rewardTable.Values.Sum();
							GameEnums.SymbolItems symbol = GameEnums.SymbolItems.Symbol;

							do
							{
								int random = UnityEngine.Random.Range(0, maxRate);

								foreach(var item in rewardTable)
								{
									if(item.Value >= random)
									{
										symbol = item.Key;
										break;
									}
									else
									{
										random -= item.Value;
									}
								}
							}
							while(rewards.ContainsKey(symbol));

							if(rewardTable.ContainsKey(symbol))
							{
								int random = UnityEngine.Random.Range(-_gameConfig.GetDailyRewardMaxBoostersCount, _gameConfig.GetDailyRewardMaxBoostersCount + 1);

								if(random > 0)
								{
									rewards.Add(symbol, (uint)random);
								}

								rewardTable.Remove(symbol);
							}
						}
						
						if(rewards.Any())
						{
							// The event records each symbol's new total (_count) and the amount
							// just granted (_get).
							var eventValue = new Dictionary<string, object>();

							foreach(var item in rewards)
							{
								if(_runtimeGameConfig.Boosters.ContainsKey(item.Key))
								{
									_runtimeGameConfig.Boosters[item.Key] += item.Value;
								}
								else
								{
									_runtimeGameConfig.Boosters.Add(item.Key, item.Value);
								}

								eventValue.Add(item.Key + "_count", _runtimeGameConfig.Boosters[item.Key]);
								eventValue.Add(item.Key + "_get", item.Value);
							}

                            _runtimeGameConfig.SaveMagicItems(true);

							_signalBus.Fire(new ReinitDailyNotificationsSignal());

							Open(rewards);
							AnalyticsManager.LogDailyRewards(eventValue);
						}
					}
				}
			}
		}

		private void Open(Dictionary<GameEnums.SymbolItems, uint> rewards)
		{
			foreach(var reward in rewards)
			{
				// Only items whose Symbol matches show a count; a granted symbol without an item
				// is added but not displayed.
				var rewardItem = _rewardItems.FirstOrDefault(i => i.Symbol == reward.Key);

				if(rewardItem != null)
				{
					rewardItem.Count = (int)reward.Value;
					rewardItem.gameObject.SetActive(true);
				}
			}

			OpenBanner();
		}

		private void OnOpenBanner() 
		{
			_blur.Activate();

			if(_backgroundTeener != null)
			{
				_backgroundTeener.Play(true, _coroutineManager);
			}
		}
		private void OnCloseBanner()
		{
			_blur.Deactivate();

			if(_backgroundTeener != null)
			{
				_backgroundTeener.Play(false, _coroutineManager);
			}
		}

		private void OnGetButtonClick()
		{
			AudioManager.PlayOneShot(GameEnums.Sounds.Button);
			// With both scroll snaps set, the first press turns them to page 1 and sets _nextStep,
			// and the next press closes and resets them to page 0. The saved counter allows this
			// two-step flow only three times.
			if(!_nextStep && _textScrollSnap != null && _buttonTextScrollSnap != null)
			{
				int count = UserPrefsManager.GetInt(GameEnums.UserPrefsKeys.daily_reward_count, 0);

				if(count < 3)
				{
					UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.daily_reward_count, count + 1, true);

					_textScrollSnap.ChangePage(1);
					_buttonTextScrollSnap.ChangePage(1);

					_nextStep = true;
					return;
				}
			}

			CloseBanner();

			if(_textScrollSnap != null) _textScrollSnap.ChangePage(0);
			if(_buttonTextScrollSnap != null) _buttonTextScrollSnap.ChangePage(0);
			_nextStep = false;
		}

		/// <summary>
		/// True while the second page is showing, so the next press closes the banner.
		/// </summary>
		private bool _nextStep = false;
	}
}
