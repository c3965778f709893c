// Stand-in for the analytics, Facebook and haptics services: each call is written to the log and changes nothing else.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Analytics
{
    public static class AnalyticsEvent
    {
        static void Send(string call, string name = null, IDictionary<string, object> data = null)
        {
            string args = data == null ? "" : string.Join(", ", data.Select(p => p.Key + "=" + p.Value));
            Debug.Log($"AnalyticsEvent.{call}({name}) {args}");
        }

        /// <summary>
        /// Returns nothing here, unlike Unity's AnalyticsEvent methods, which return an
        /// AnalyticsResult.
        /// </summary>
        public static void GameStart() { Send("GameStart"); }
        public static void GameOver() { Send("GameOver"); }
        public static void GameOver(string name, IDictionary<string, object> eventData) { Send("GameOver", name, eventData); }
        public static void ScreenVisit(string screenName) { Send("ScreenVisit", screenName); }
        public static void LevelStart(string levelName) { Send("LevelStart", levelName); }
        public static void LevelComplete(string levelName, IDictionary<string, object> eventData) { Send("LevelComplete", levelName, eventData); }
        public static void LevelFail(string levelName) { Send("LevelFail", levelName); }
        public static void LevelQuit(string levelName) { Send("LevelQuit", levelName); }
        public static void LevelSkip(string levelName) { Send("LevelSkip", levelName); }
        public static void LevelUp(string name, IDictionary<string, object> eventData) { Send("LevelUp", name, eventData); }
        public static void Custom(string customEventName, IDictionary<string, object> eventData) { Send("Custom", customEventName, eventData); }
    }
}

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        public static bool IsInitialized { get; internal set; }

        /// <summary>
        /// Sets IsInitialized and runs the callback at once, before returning, whereas the Facebook
        /// SDK finishes initialising asynchronously and calls back later.
        /// </summary>
        public static void Init(InitDelegate onInitComplete)
        {
            Debug.Log("FB.Init");
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { Debug.Log("FB.ActivateApp"); }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log($"FB.LogAppEvent({logEvent}) " + string.Join(", ", (parameters ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value)));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log($"FB.LogPurchase({logPurchase} {currency})");
        }
    }
}

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { Selection, Success, Warning, Failure, LightImpact, MediumImpact, HeavyImpact }

    public static class MMVibrationManager
    {
        public static void iOSInitializeHaptics() { Debug.Log("MMVibrationManager.iOSInitializeHaptics"); }
        public static void Haptic(HapticTypes type, bool defaultToRegularVibrate = false) { Debug.Log("MMVibrationManager.Haptic " + type); }
    }
}
