/*
 * Static analytics facade that logs each game event to the console and forwards it to Unity
 * Analytics through AnalyticsEvent, to the Facebook SDK as an app event, or to both. Every
 * Facebook send goes through UseFacebook, which starts FB.Init lazily and drops the event while
 * the SDK is not yet initialized. The init callback then activates the app and runs
 * SendAutoDataToFacebook. Day-one and day-two play statistics are accumulated by
 * FinalizeFacebookAutoData into persisted Settings keys. SendAutoDataToFacebook later reports each
 * batch once, and saved sent flags keep a batch from repeating.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace Core
{
	public static class AnalyticsService
	{
		/// <summary>
		/// If the SDK is already initialized the app is activated at once; otherwise UseFacebook
		/// starts FB.Init and activation happens in HandleFacebookActivation once that completes.
		/// </summary>
		public static void Initialize()
		{
			if (UseFacebook())
			{
				FB.ActivateApp();
			}
		}

		public static void AppStart()
		{
			Debug.Log($"-[CORE] Analytics: App Start");
			// Goes through CustomEvent, so it reaches both Unity Analytics and Facebook with an
			// empty parameter set.
			CustomEvent("app_start", new Dictionary<string, object>());
		}

		public static void AppFinish()
		{
			Debug.Log($"-[CORE] Analytics: App Finish");
			CustomEvent("app_finish", new Dictionary<string, object>());
			SendToFacebook("app_finish");
		}

		public static void GameStart()
		{
			Debug.Log($"-[CORE] Analytics: Game Start");
			AnalyticsEvent.GameStart();
			SendToFacebook("game_start");
		}

		public static void GameOver()
		{
			Debug.Log($"-[CORE] Analytics: Game Over");
			AnalyticsEvent.GameOver();
			SendToFacebook("Game Over");
		}

		/// <summary>
		/// eventData must not be null: after it goes to Unity Analytics it is copied into a new
		/// Dictionary for Facebook, and that copy throws ArgumentNullException on null.
		/// </summary>
		public static void GameOver(Dictionary<string, object> eventData)
		{
			Debug.Log($"-[CORE] Analytics: Game Over");
			AnalyticsEvent.GameOver("Game Over", eventData);
			SendToFacebook("Game Over", new Dictionary<string, object>(eventData));
		}

		public static void ScreenShow(string screenName)
		{
			Debug.Log($"-[CORE] Analytics: Screen Visit");
			AnalyticsEvent.ScreenVisit(screenName);
			// Facebook gets the screen name as one string parameter, e.g. ScreenShow("Shop") logs
			// screen_show with screen_name = "Shop".
			SendToFacebook("screen_show", "screen_name", screenName);
		}

		/// <summary>
		/// The ad events below go only to Facebook, with the flag sent as the string "True" or
		/// "False" under ad_is_rewarded.
		/// </summary>
		public static void AdOffer(bool rewarded)
		{
			Debug.Log($"-[CORE] Analytics: AD Offer. Rewarded: {rewarded}");
			SendToFacebook("ad_offer", "ad_is_rewarded", rewarded.ToString());
		}

		public static void AdStartShow(bool rewarded)
		{
			Debug.Log($"-[CORE] Analytics: AD Start Show. Rewarded: {rewarded}");
			SendToFacebook("ad_show", "ad_is_rewarded", rewarded.ToString());
		}

		public static void AdFinishShow(bool rewarded)
		{
			Debug.Log($"-[CORE] Analytics: AD Finish Show. Rewarded: {rewarded}");
			SendToFacebook("ad_finish", "ad_is_rewarded", rewarded.ToString());
		}

		public static void AdSkiped(bool rewarded)
		{
			Debug.Log($"-[CORE] Analytics: AD Skiped. Rewarded: {rewarded}");
			SendToFacebook("ad_skiped", "ad_is_rewarded", rewarded.ToString());
		}

		public static void AdCompleteAdAction(bool rewarded)
		{
			Debug.Log($"-[CORE] Analytics: AD action complete. Rewarded: {rewarded}");
			SendToFacebook("ad_completed_action", "ad_is_rewarded", rewarded.ToString());
		}

		/// <summary>
		/// Only Facebook is told, under the same "Stage Clear" event name that LevelComplete uses,
		/// so on Facebook the two calls look alike.
		/// </summary>
		public static void StageComplete(int stage)
		{
			Debug.Log($"-[CORE] Analytics: Stage Complete. Stage: {stage}");
			SendToFacebook("Stage Clear", "stage", stage.ToString());
		}

		public static void LevelStart(int stage)
		{
			Debug.Log($"-[CORE] Analytics: Level Start. Stage: {stage}");
			AnalyticsEvent.LevelStart(stage.ToString());
			SendToFacebook("Stage Start", "stage", stage.ToString());
		}

		/// <summary>
		/// eventData may be null here because only Unity Analytics receives it; Facebook gets just
		/// the stage number as a string.
		/// </summary>
		public static void LevelComplete(int stage, Dictionary<string, object> eventData = null)
		{
			Debug.Log($"-[CORE] Analytics: Level Complete. Stage: {stage}");
			AnalyticsEvent.LevelComplete(stage.ToString(), eventData);
			SendToFacebook("Stage Clear", "stage", stage.ToString());
		}

		public static void LevelFail(int stage)
		{
			Debug.Log($"-[CORE] Analytics: Level Fail. Stage: {stage}");
			AnalyticsEvent.LevelFail(stage.ToString());
			SendToFacebook("Stage Fail", "stage", stage.ToString());
		}

		public static void LevelQuit(string levelName)
		{
			Debug.Log($"-[CORE] Analytics: Level Quit. Level Name: {levelName}");
			AnalyticsEvent.LevelQuit(levelName);
			SendToFacebook("level_quit", "level_name", levelName);
		}

		public static void LevelSkip(string levelName)
		{
			Debug.Log($"-[CORE] Analytics: Level Skip. Level Name: {levelName}");
			AnalyticsEvent.LevelSkip(levelName);
			SendToFacebook("level_skip", "level_name", levelName);
		}

		/// <summary>
		/// Reported to Unity Analytics as a level-up, with the rank number as its name.
		/// </summary>
		public static void RankUp(int rank, Dictionary<string, object> eventData = null)
		{
			Debug.Log($"-[CORE] Analytics: Rank Up. Rank: {rank}");
			AnalyticsEvent.LevelUp(rank.ToString(), eventData);
			SendToFacebook("Rank Up", "rank", rank.ToString());
		}

		/// <summary>
		/// eventData must not be null, because it is copied into a new Dictionary for Facebook
		/// after going to Unity Analytics.
		/// </summary>
		public static void CustomEvent(string customEventName, Dictionary<string, object> eventData)
		{
			Debug.Log($"-[CORE] Analytics: Send CustomEvent");
			AnalyticsEvent.Custom(customEventName, eventData);
			SendToFacebook(customEventName, new Dictionary<string, object>(eventData));
		}

		#region FACEBOOK
		/// <summary>
		/// Returns whether the Facebook SDK is ready. While it is not, every call starts FB.Init
		/// again with HandleFacebookActivation as the callback and returns false, so the caller's
		/// event is dropped rather than queued.
		/// </summary>
		private static bool UseFacebook()
		{
			if (!FB.IsInitialized)
			{
				Debug.Log("-[CORE] Analytics: Facebook Don't initialized. Initializing Facebook Analytics NOW");
				FB.Init(HandleFacebookActivation);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs once FB.Init completes, giving any due day-one or day-two data its first chance to
		/// be reported.
		/// </summary>
		private static void HandleFacebookActivation()
		{
			FB.ActivateApp();

			SendAutoDataToFacebook();
		}

		/// <summary>
		/// Reports at most one day's batch per call: day-one data once the calendar day of first
		/// play has passed, otherwise day-two data once two days have passed. Each batch's sent
		/// flag is saved before sending, so a batch goes out only once.
		/// </summary>
		public static void SendAutoDataToFacebook(bool force = false)
		{
			if (!FB.IsInitialized)
			{
				Debug.Log("-[CORE] Analytics: Facebook Autodata: Facebook don't initialized.");
				return;
			}
			
			Debug.Log("-[CORE] Analytics: Check for AutoData to Facebook.");
			
			// The default passed is the current time, so if the load falls back to it, the count
			// comes out as 0 days and nothing is sent.
			long firstPlay = Settings.Load("FacebookAnalyticsFirstPlayTime", System.DateTime.Now.Ticks);
			System.DateTime firstPlayDate = new System.DateTime(firstPlay);
			// Cutting first play back to midnight counts calendar days: first play at 23:00,
			// checked at 01:00 the next day, gives 25 hours and daysFromFirstPlay 1.
			firstPlayDate = new System.DateTime(firstPlayDate.Year, firstPlayDate.Month, firstPlayDate.Day, 0, 0, 0);

			int daysFromFirstPlay = (int)(System.DateTime.Now - firstPlayDate).TotalDays;
			// force pretends one day has passed, which can release day-one data early but never
			// day-two data, since that needs more than 1.
			if (force)
				daysFromFirstPlay = 1;
			bool sentFirstDayData = Settings.Load("FacebookAnalyticsFirstDataSent", false);
			bool sentSecondDayData = Settings.Load("FacebookAnalyticsSecondDataSent", false);

			Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Sent First Day Date?: {sentFirstDayData}");
			Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Sent Second Day Date?: {sentSecondDayData}");
			Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Days from first play: {daysFromFirstPlay}");

			if (!sentFirstDayData && daysFromFirstPlay > 0)
			{
				// SEND DATA FOR THE FIRST DAY

				Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Sending First Day Data");
				Settings.Save("FacebookAnalyticsFirstDataSent", true);

				int sessionLength = Settings.Load("FacebookAnalyticsFirstDataSessionLength", 0);
				string lastScreen = Settings.Load("FacebookAnalyticsFirstDataLastScreen", "Main Screen");
				int stage = Settings.Load("FacebookAnalyticsFirstDataStage", 1);

				Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Session Length: {sessionLength}");
				Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Last Screen: {lastScreen}");
				Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Stage: {stage}");

				SendToFacebook("Day 1 Session", new Dictionary<string, object>() { { "session", sessionLength } });
				SendToFacebook("Day 1 Play Place", new Dictionary<string, object>() { { "place", lastScreen } });
				SendToFacebook("Day 1 Play Stage", new Dictionary<string, object>() { { "stage", stage } });

				// Returning here means day-two data, even if also due, waits for a later call.
				return;
			}

			if (!sentSecondDayData && daysFromFirstPlay > 1)
			{
				// SEND DATA FOR THE SECOND DAY

				Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Sending Second Day Data");
				Settings.Save("FacebookAnalyticsSecondDataSent", true);

				int sessionLength = Settings.Load("FacebookAnalyticsSecondDataSessionLength", 0);
				string lastScreen = Settings.Load("FacebookAnalyticsSecondDataLastScreen", "Main Screen");
				int stage = Settings.Load("FacebookAnalyticsSecondDataStage", 1);

				Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Session Length: {sessionLength}");
				Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Last Screen: {lastScreen}");
				Debug.Log($"-[CORE] Analytics: Check for AutoData to Facebook. Stage: {stage}");

				SendToFacebook("Day 2 Session", new Dictionary<string, object>() { { "session", sessionLength } });
				SendToFacebook("Day 2 Play Place", new Dictionary<string, object>() { { "place", lastScreen } });
				SendToFacebook("Day 2 Play Stage", new Dictionary<string, object>() { { "stage", stage } });

				return;
			}
		}

		/// <summary>
		/// Adds currentSessionTime to the running session length and records the latest screen and
		/// stage for the current day window, for SendAutoDataToFacebook to report later.
		/// </summary>
		public static void FinalizeFacebookAutoData(float currentSessionTime, string lastScreen, int stage)
		{
			Debug.Log("-[CORE] Analytics: Save the AutoData for Facebook.");

			long firstPlay = Settings.Load("FacebookAnalyticsFirstPlayTime", System.DateTime.Now.Ticks);
			System.DateTime firstPlayDate = new System.DateTime(firstPlay);
			System.DateTime now = System.DateTime.Now;
			bool sentFirstDayData = Settings.Load("FacebookAnalyticsFirstDataSent", false);
			bool sentSecondDayData = Settings.Load("FacebookAnalyticsSecondDataSent", false);

			// Unlike SendAutoDataToFacebook, this count is not aligned to midnight. Under 24 hours
			// since first play updates day-one data and 48 hours or more updates day-two data.
			// From 24 up to 48 hours, nothing is saved.
			int daysFromFirstPlay = (int)(now - firstPlayDate).TotalDays;
			
			if (!sentFirstDayData && daysFromFirstPlay < 1)
			{
				int actualSessionLength = Settings.Load("FacebookAnalyticsFirstDataSessionLength", 0);
				// The sum is truncated to an int: 30 stored plus 12.7 is saved as 42.
				int sessionLength = (int)(actualSessionLength + currentSessionTime);
				Settings.Save("FacebookAnalyticsFirstDataSessionLength", sessionLength);
				Settings.Save("FacebookAnalyticsFirstDataLastScreen", lastScreen);
				Settings.Save("FacebookAnalyticsFirstDataStage", stage);
				Debug.Log($"-[CORE] Analytics: Save the AutoData for Facebook:  First Day. Session : {sessionLength}. Last Screen: {lastScreen}. Stage: {stage}");

				return;
			}

			if (!sentSecondDayData && daysFromFirstPlay > 1)
			{
				int actualSessionLength = Settings.Load("FacebookAnalyticsSecondDataSessionLength", 0);
				int sessionLength = (int)(actualSessionLength + currentSessionTime);
				Settings.Save("FacebookAnalyticsSecondDataSessionLength", sessionLength);
				Settings.Save("FacebookAnalyticsSecondDataLastScreen", lastScreen);
				Settings.Save("FacebookAnalyticsSecondDataStage", stage);
				Debug.Log($"-[CORE] Analytics: Save the AutoData for Facebook:  Second Day. Session : {sessionLength}. Last Screen: {lastScreen}. Stage: {stage}");

				return;
			}

		}

		/// <summary>
		/// Builds the parameter dictionary from up to two name/value pairs, skipping any pair whose
		/// name is null or empty; with no names the event goes out with an empty dictionary and no
		/// value to sum.
		/// </summary>
		private static void SendToFacebook(string eventName, string parameterName = "", string parameterValue = "", string parameterName2 = "", string parameterValue2 = "")
		{
			if (!UseFacebook())
			{
				Debug.Log($"-[CORE] Analytics: Dont send Facebook Event: {eventName}. Facebook Starting...");
				return;
			}

			var parameters = new Dictionary<string, object>();
			if (!string.IsNullOrEmpty(parameterName))
			{
				parameters.Add(parameterName, parameterValue);
			}
			if (!string.IsNullOrEmpty(parameterName2))
			{
				parameters.Add(parameterName2, parameterValue2);
			}

			Debug.Log($"-[CORE] Analytics: Send to Facebook the Event: {eventName}");
			FB.LogAppEvent(eventName, null, parameters);
		}

		/// <summary>
		/// Passes the given dictionary through as is, silently dropping the event when Facebook is
		/// not ready.
		/// </summary>
		private static void SendToFacebook(string eventName, Dictionary<string, object> parameters)
		{
			if (!UseFacebook())
			{
				return;
			}

			FB.LogAppEvent(eventName, null, parameters);
		}

		private static void SendToFacebookPurchase(float price, string isoCurrencyCode, string itemName)
		{
			if (!UseFacebook())
			{
				return;
			}

			var parameters = new Dictionary<string, object>();
			if (!string.IsNullOrEmpty(itemName))
			{
				parameters.Add("store_buyed_item_name", itemName);
			}

			FB.LogPurchase(price, isoCurrencyCode, parameters);
		}

		#endregion
	}
}
