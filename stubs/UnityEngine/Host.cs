// Stand-in for the engine's host side (scene loading, the frame loop, input feed, PlayerPrefs file); not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the engine does around the scripts: used by the start and the tests only.</summary>
    public static class Host
    {
        internal static bool Loading;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        public static int Frame { get; private set; }
        public static int ErrorCount { get; private set; }
        public static readonly List<string> Logs = new List<string>();

        /// <summary>Tears the old scene down, builds the new one without running scripts, then sends Awake as the engine does on load.</summary>
        public static void Load(Action build)
        {
            Teardown();
            Loading = true;
            try { build(); }
            finally { Loading = false; }
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
            {
                if (!mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) Awaken(mb);
            }
        }

        public static void Teardown()
        {
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.awoken && !mb.destroyed) Invoke(mb, "OnDestroy");
            }
            foreach (var o in objects) o.destroyed = true;
            foreach (var c in components) c.destroyed = true;
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            Physics.contacts.Clear();
            LeanTween.Clear();
            Facebook.Unity.FB.IsInitialized = false;
            Input.ResetInputAxes();
            Input.held = false;
            Frame = 0;
            Time.time = 0;
            ErrorCount = 0;
            Logs.Clear();
        }

        public static void SetPrefsFile(string path) { PlayerPrefs.Open(path); }

        /// <summary>The live components of a type, in the order they were made.</summary>
        public static List<T> All<T>() { return components.OfType<T>().Where(c => !((Object)(object)c).destroyed).ToList(); }

        public static void AddClip(Animator animator, AnimationClip clip) { animator.clips[clip.name] = clip; }
        public static string AnimatorState(Animator animator) { return animator.state; }

        public static void SetRandomSeed(int seed) { Random.rng = new System.Random(seed); }

        /// <summary>Runs the frames that fill this many seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.FixedStep);
            for (int i = 0; i < frames; i++) RunFrame();
        }

        /// <summary>
        /// Every frame lasts exactly Time.FixedStep and runs FixedUpdate once. In Unity, frame time
        /// varies and FixedUpdate can run zero or several times in a frame. Scripts that have been
        /// awoken and are live get Start here, before that frame's FixedUpdate.
        /// </summary>
        public static void RunFrame()
        {
            Frame++;
            Time.time = (float)(Frame * (double)Time.FixedStep);
            Time.deltaTime = Time.FixedStep;
            foreach (var mb in Behaviours())
            {
                if (!mb.started && mb.awoken && Live(mb))
                {
                    mb.started = true;
                    Invoke(mb, "Start");
                }
            }
            Broadcast("FixedUpdate");
            Physics.Step(Time.FixedStep);
            Broadcast("Update");
            RunCoroutines(false);
            AI.NavMeshAgent.StepAll(Time.FixedStep);
            Animator.StepAll(Time.FixedStep);
            Broadcast("LateUpdate");
            RunCoroutines(true);
            Input.down = Input.up = false;
            Input.keysDown.Clear();
        }

        public static void MouseDown(float x, float y) { Input.mouse = new Vector3(x, y, 0); Input.held = Input.down = true; RunFrame(); }
        public static void MouseMove(float x, float y) { Input.mouse = new Vector3(x, y, 0); RunFrame(); }
        public static void MouseUp() { Input.held = false; Input.up = true; RunFrame(); }
        public static void KeyDown(KeyCode key) { Input.keysDown.Add(key); RunFrame(); }

        /// <summary>Sends a message to every script of every active object, as the engine does for application events.</summary>
        public static void SendMessageToAll(string methodName, object value)
        {
            foreach (var mb in Behaviours()) if (Live(mb)) Invoke(mb, methodName, value);
        }

        static MonoBehaviour[] Behaviours() { return components.OfType<MonoBehaviour>().ToArray(); }
        static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.isEnabled && mb.gameObject.activeInHierarchy; }

        static void Broadcast(string message)
        {
            foreach (var mb in Behaviours()) if (mb.started && Live(mb)) Invoke(mb, message);
        }

        internal static void Write(string level, string message)
        {
            string line = level + ": " + message;
            Logs.Add(line);
            if (level == "Error") ErrorCount++;
            Console.Error.WriteLine(line);
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Invoke(mb, "Awake");
        }

        /// <summary>Awake for scripts that became active in the hierarchy; coroutines stop on those that became inactive.</summary>
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (!wasActive && now && !Loading)
            {
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(false)) Awaken(mb);
            }
            if (wasActive && !now)
            {
                foreach (var co in coroutines) if (!co.owner.gameObject.activeInHierarchy) co.done = true;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            var comp = (Component)obj;
            if (comp is MonoBehaviour mb && mb.awoken) Invoke(mb, "OnDestroy");
            comp.destroyed = true;
            comp.gameObject.components.Remove(comp);
            components.Remove(comp);
            foreach (var co in coroutines) if (co.owner == null) co.done = true;
        }

        /// <summary>Finds the message by name, private ones on base classes included, and logs an exception as an error.</summary>
        internal static void Invoke(MonoBehaviour mb, string message, object arg = null)
        {
            var key = (mb.GetType(), message);
            if (!messageCache.TryGetValue(key, out var method))
            {
                for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                }
                messageCache[key] = method;
            }
            if (method == null) return;
            try
            {
                var result = method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Write("Error", $"{e.InnerException?.GetType().Name}: {e.InnerException?.Message} in {mb.GetType().Name}.{message}\n{e.InnerException?.StackTrace}");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            string typeName = routine.GetType().Name;
            int open = typeName.IndexOf('<'), close = typeName.IndexOf('>');
            var co = new Coroutine { owner = owner, routine = routine, method = open >= 0 && close > open ? typeName.Substring(open + 1, close - open - 1) : typeName };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string method)
        {
            foreach (var co in coroutines) if (co.owner == owner && co.method == method) co.done = true;
        }

        static void Step(Coroutine co)
        {
            if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                Write("Error", $"{e.GetType().Name}: {e.Message} in coroutine {co.method}\n{e.StackTrace}");
                more = false;
            }
            // Only WaitForEndOfFrame and WaitForSeconds are told apart. Any other yielded value,
            // including WaitForFixedUpdate or a nested coroutine, resumes on the next frame. Unity
            // instead waits for a nested coroutine to finish.
            if (!more) { co.done = true; return; }
            object y = co.routine.Current;
            co.endOfFrame = y is WaitForEndOfFrame;
            co.resumeFrame = co.endOfFrame ? Frame : Frame + 1;
            co.resumeTime = y is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame || Frame < co.resumeFrame) continue;
                if (Time.time + 1e-4 < co.resumeTime) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    /// <summary>Kept in a plain text file whose path the host sets, one "type key value" a line.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, KeyValuePair<char, string>> store = new Dictionary<string, KeyValuePair<char, string>>();
        static string path;

        internal static void Open(string file)
        {
            path = file;
            store.Clear();
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split('\t');
                if (parts.Length == 3 && parts[0].Length == 1) store[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
        static string Unescape(string s) { return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\"); }

        /// <summary>
        /// Each Set, DeleteKey and DeleteAll rewrites the whole file at once, unlike Unity, which
        /// writes PlayerPrefs on Save or on quit. Until Host.SetPrefsFile sets a path, values live
        /// only in memory.
        /// </summary>
        static void Put(string key, char type, string value)
        {
            store[key] = new KeyValuePair<char, string>(type, value);
            Save();
        }

        static bool TryGet(string key, char type, out string value)
        {
            bool found = store.TryGetValue(key, out var v) && v.Key == type;
            value = found ? v.Value : null;
            return found;
        }

        public static void Save()
        {
            if (path == null) return;
            File.WriteAllLines(path, store.Select(p => p.Value.Key + "\t" + Escape(p.Key) + "\t" + Escape(p.Value.Value)));
        }

        public static void SetInt(string key, int value) { Put(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Put(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Put(key, 's', value ?? ""); }
        public static int GetInt(string key, int defaultValue = 0) { return TryGet(key, 'i', out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return TryGet(key, 'f', out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return TryGet(key, 's', out var v) ? v : defaultValue; }
        public static bool HasKey(string key) { return store.ContainsKey(key); }
        public static void DeleteKey(string key) { if (store.Remove(key)) Save(); }
        public static void DeleteAll() { store.Clear(); Save(); }
    }
}
