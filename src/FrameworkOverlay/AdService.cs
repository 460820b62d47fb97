	using UnityEngine;

using CoreFramework;
using CoreFramework.Json;

using System;
using System.Collections.Generic;

using GoogleMobileAds.Api;

using UnityEngine.Advertisements;

namespace FrameworkOverlay {
	/// <summary>
	/// Wraps AdMob banner, interstitial and video ads plus a Unity Ads rewarded video. Only the ad
	/// attempt counter is saved.
	/// </summary>
	public sealed class AdService : Service, ISavable {
		private const string k_keyAdAttempt = "AdAttempt"; //The number of times an ad was attempted to show

		private LegalService m_legalService;

		//The video ad & the delegates associated with it
			private RewardBasedVideoAd m_videoAd;
			private Action m_videoCallback;

		//The number of ads to skip before displaying the next one
			private int m_adSpacing;

			/// <summary>
			/// Interstitial and video ads share this counter, so skips counted for one also delay
			/// the other. It is saved so the spacing carries across sessions.
			/// </summary>
			private int m_currentAttempt;

		//The interstitial ad & the delegates associated with it
			private InterstitialAd m_interstitialAd;
			private Action m_interstitialCallback;

		//The banner ad & the id for it
			private BannerView m_bannerView;
			private bool m_bannerVisible;

		//The IDs assigned to this app by AdMob
			private string m_videoID = string.Empty;
			private string m_interstitialID = string.Empty;

			private const string k_testAppId = "ca-app-pub-3940256099942544~3347511713"; //This ID is available to everyone for test ads
			private const string k_testBannerId = "ca-app-pub-3940256099942544/6300978111"; //This ID is available to everyone for test ads
			private const string k_testInterstitialId = "ca-app-pub-3940256099942544/1033173712"; //This ID is available to everyone for test ads
			private const string k_testVideoId = "ca-app-pub-3940256099942544/5224354917"; //This ID is available to everyone for test ads

			private bool m_disabled; //Set if the user has paid to remove ads

		private Action<bool> m_rewardedVideoCallback;

		private const string k_rewardedVideoID = "rewardedVideo";

		//---Public Functions---//
			public override void OnCompleteInitialisation() {
				m_legalService = GlobalDirector.Service<LegalService>();

				if (GameSettings.Instance().m_debugBuild) {
					//We're using test ids
						MobileAds.Initialize(k_testAppId);
						LoadBanner(k_testBannerId);

						// The ID must be set before CreateInterstitial, which builds the ad from
						// m_interstitialID. The same order applies to m_videoID and CreateVideoAd.
						m_interstitialID = k_testInterstitialId;
						CreateInterstitial();

						m_videoID = k_testVideoId;
						CreateVideoAd();
				} else {
					//The Ad details are added to the server config json
						AdsData adsData = GameSettings.Instance().GetAdsData();

					//Load the sub systems...
						MobileAds.Initialize(adsData.m_appID);

						// An empty ID leaves that ad type unloaded. For interstitial and video,
						// the Show call then just runs the callback.
						if (adsData.m_bannerID != string.Empty) {
							LoadBanner(adsData.m_bannerID);
						}

						if (adsData.m_interstitialID != string.Empty) {
							m_interstitialID = adsData.m_interstitialID;
							CreateInterstitial();
						}

						if (adsData.m_videoID != string.Empty) {
							m_videoID = adsData.m_videoID;
							CreateVideoAd();
						}
				}

				this.RegisterCaching();
			}

			//---ISavable Functions---//
			public object Serialize() {
				return new JsonDictionary {
					{ k_keyAdAttempt, m_currentAttempt }
				};
			}

			public void Deserialize(object data) {
				Dictionary<string, object> dataAsDictionary = JsonWrapper.AsDictionary(data, true);

				// A missing key restarts the counter at zero.
				m_currentAttempt = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dataAsDictionary, k_keyAdAttempt, 0));
			}
			//---

			public bool AreAdsReady() {
				if (m_disabled) {
					return false;
				}

				return Advertisement.IsReady(k_rewardedVideoID);
			}

			public bool AreInterstitialAdsReady() {
				if (m_disabled) {
					return false;
				}

				// In Unity-ads, the Interstitial ad and Rewarded Ad/video ads are the same thing
				return false;
			}

			public void SetAdSpacing(int spacing) {
				m_adSpacing = spacing;
			}

			/// <summary>
			/// HideBanner must run before the flag is set, because it returns early once ads are
			/// disabled.
			/// </summary>
			public void DisableAds() {
				//We'll keep the loaded ads, but just won't display them
					HideBanner();

				m_disabled = true;
			}

		//---Banner Ad---//
			public void ShowBanner() {
				if (m_disabled) {
					return;
				}

				if (!m_bannerVisible) {
					m_bannerVisible = true;

					if (m_bannerView != null) {
						m_bannerView.Show();
					}
				}
			}

			public void HideBanner() {
				if (m_disabled) {
					return;
				}

				if (m_bannerVisible) {
					m_bannerVisible = false;

					if (m_bannerView != null) {
						m_bannerView.Hide();
					}
				}
			}

		//---Interstitial Ad---//
			public void ShowInterstitial(Action callback) {
				if (m_disabled) {
					callback.SafeInvoke();
					return;
				}
					
				// When no ad is ready, the counter is left untouched, a load is requested for next
				// time and the game carries on at once.
				if (Application.isEditor || m_interstitialAd == null || !m_interstitialAd.IsLoaded()) {
					LoadInterstitial();

					callback.SafeInvoke();
				} else {
					// With spacing 2, calls one and two skip (counter 0 to 2). Call three shows
					// the ad and resets the counter to 0, so one call in every spacing + 1 shows
					// an ad. Spacing 0 shows every time.
					if (m_currentAttempt < m_adSpacing) {
						m_currentAttempt++;
						this.Save();

						callback.SafeInvoke();
					} else {
						//Reset the attempt counter
							m_currentAttempt = 0;
							this.Save();

						//Show the Ad
							m_interstitialCallback = callback;
							m_interstitialAd.Show();
					}
				}
			}

		//---Video Ad---//
			public void ShowVideoAd(Action callback) {
				if (m_disabled) {
					callback.SafeInvoke();
					return;
				}

				if (Application.isEditor || m_videoAd == null || !m_videoAd.IsLoaded()) {
					LoadVideoAd();

					callback.SafeInvoke();
				} else {
					if (m_currentAttempt < m_adSpacing) {
						m_currentAttempt++;
						this.Save();

						callback.SafeInvoke();
					} else {
						//Reset the attempt counter
							m_currentAttempt = 0;
							this.Save();

						//Show the Ad
							m_videoCallback = callback;
							m_videoAd.Show();
					}
				}
			}

			//---

		//---Unity Ads---///
			public void ShowRewardedAd(Action<bool> callback) {
				// Rewarded ads go through Unity Ads, not AdMob, so readiness is checked there.
				// Callers always get a result, false when nothing is shown.
				if (m_disabled || !AreAdsReady()) {
					callback.SafeInvoke(false);
					return;
				}

				m_rewardedVideoCallback = callback;
			
				ShowOptions options = new ShowOptions { resultCallback = OnRewardedAdWatched };

				Advertisement.Show(k_rewardedVideoID, options);
			}

			private void OnVideoAdWatched(ShowResult result) {
				//Once the video is over, re-invoke our callback
					m_videoCallback.SafeInvoke();
					m_videoCallback = null;
			}

			/// <summary>
			/// Only a finished view grants the reward. Failed and skipped views report false.
			/// </summary>
			private void OnRewardedAdWatched(ShowResult result) {
				bool grantReward = false;

				switch (result) {
					case ShowResult.Failed:
						Debug.LogError("The ad failed to be shown.");
						break;
					case ShowResult.Finished:
						Debug.Log("The ad was successfully shown.");
						grantReward = true;
						break;
					case ShowResult.Skipped:
						Debug.Log("The ad was skipped before reaching the end.");
						break;
				}

				m_rewardedVideoCallback.SafeInvoke(grantReward);
				m_rewardedVideoCallback = null;
			}

		//---Helper Functions---//
			private void LoadBanner(string bannerID) {
				//The banner will default to the bottom of the screen
					m_bannerView = new BannerView(bannerID, AdSize.Banner, AdPosition.Bottom);

				//This will return once the Ad is loaded or has failed to load
					m_bannerView.OnAdLoaded += HandleOnBannerLoaded;

				AdRequest request = BuildAdRequest();

				m_bannerView.LoadAd(request);

				// The banner stays hidden until ShowBanner. HandleOnBannerLoaded reapplies
				// m_bannerVisible once the ad has loaded.
				m_bannerView.Hide();
			}
				
			private void HandleOnBannerLoaded(object sender, EventArgs args) {
				if (!m_bannerVisible) {
					m_bannerView.Hide();
				} else {
					m_bannerView.Show();
				}
			}

			private void CreateInterstitial() {
				//If this ad already exists...
					if (m_interstitialAd != null) {
						//Remove all our event listeners
							m_interstitialAd.OnAdClosed -= HandleOnInterstitialClosed;
					}

				//Initialise the ad
					m_interstitialAd = new InterstitialAd(m_interstitialID);

				//Create our event listeners
					m_interstitialAd.OnAdClosed += HandleOnInterstitialClosed;

				LoadInterstitial();
			}

			private void LoadInterstitial() {
				//Asks AdMob to load the ad...
					if (m_interstitialAd != null) {
						AdRequest request = BuildAdRequest();

						m_interstitialAd.LoadAd(request);
					}
			}

			private void HandleOnInterstitialClosed(object sender, EventArgs args) {
				//We went back to the game so re-invoke our callback...
					m_interstitialCallback.SafeInvoke();
					m_interstitialCallback = null;

				LoadInterstitial(); //Will prepare the next interstitial
			}

			private void CreateVideoAd() {
				//Initialise the instance
					m_videoAd = RewardBasedVideoAd.Instance;

				//We will skip on to next game after the video is skipped (attempt counter)
					m_videoAd.OnAdClosed += HandleOnVideoClosed;

				//Load the ad the first time
					LoadVideoAd();
			}

			private void LoadVideoAd() {
				//Asks AdMob to load the video ad...
					if (m_videoAd != null) {
						AdRequest request = BuildAdRequest();

						m_videoAd.LoadAd(request, m_videoID);
					}
			}

			private void HandleOnVideoClosed(object sender, EventArgs args) {
				//We went back to the game so re-invoke our callback...
					m_videoCallback.SafeInvoke();
					m_videoCallback = null;

				LoadVideoAd(); //Will prepare the next video
			}

			private AdRequest BuildAdRequest() {
				string personalisedAds = "1"; //For some reason '0' indicates personalised ads and '1' indicates non-personalised ads

				// Non-personalised is the default. Personalised ads are requested only when the
				// legal service reports them enabled.
				if (m_legalService.PersonalisedAdsEnabled) {
					personalisedAds = "0";
				}

				return new AdRequest.Builder().AddExtra("npa", personalisedAds).Build();
			}
			//---
	}
}
