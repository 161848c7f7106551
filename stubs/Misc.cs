// Stand-in for Unity (UnityEngine and the packages the scripts name): camera, prefs, JSON, events, scenes, input, UI text. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Engine.all.Find(c => c is Camera cam && cam.isActiveAndEnabled && cam.tag == "MainCamera") as Camera;
    }

    public class Renderer : Component { public bool enabled = true; }

    public class ParticleSystem : Component
    {
        [NonSerialized] public bool isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Sprite : Object { }

    public static class Gizmos
    {
        public static Color color;
        /// <summary>
        /// This stub draws nothing, unlike Unity, which draws a wire sphere in the Scene view; the
        /// color field is only stored.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Input
    {
        /// <summary>
        /// This is true only when an action got through InputSystem.actions was pressed this frame,
        /// unlike Unity, where any key or mouse button counts.
        /// </summary>
        public static bool anyKeyDown => InputSystem.InputSystem.actions.AnyPressedThisFrame();
    }

    /// <summary>Kept in memory; Save writes them to one file in the working folder, read back at the first use.</summary>
    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.json";
        static Dictionary<string, JsonElement> prefs;
        static Dictionary<string, JsonElement> Prefs => prefs ??= File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();

        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        public static void SetString(string key, string value) => Prefs[key] = JsonSerializer.SerializeToElement(value);
        public static void SetFloat(string key, float value) => Prefs[key] = JsonSerializer.SerializeToElement(value);
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() => Prefs.Clear();
        public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(Prefs));
    }

    /// <summary>Public and [SerializeField] fields only, as Unity's serializer; hands the text work on to System.Text.Json.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { Fields } } };

        static void Fields(JsonTypeInfo info)
        {
            // Dictionaries and lists go to System.Text.Json's own handling, unlike Unity's
            // JsonUtility, which leaves dictionary fields out.
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields of any class type are taken, unlike Unity, which leaves out fields
                    // whose custom class lacks [Serializable].
                    if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = f.GetValue;
                    p.Set = f.SetValue;
                    info.Properties.Add(p);
                }
            var type = info.Type;
            if (type.GetConstructor(Type.EmptyTypes) == null) info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(type);
        }

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        /// <summary>
        /// Only listeners added in code exist here, unlike Unity's UnityEvent, which also calls
        /// persistent listeners set in the Inspector.
        /// </summary>
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string active = "";
        static string due;
        static AsyncOperation dueOperation;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>Host: registers what a scene holds (the scene file's part).</summary>
        public static void AddScene(string name, Action build) => scenes[name] = build;

        public static Scene GetActiveScene() => new Scene { name = active };
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            due = sceneName;
            return dueOperation = new AsyncOperation();
        }

        internal static void LoadDue()
        {
            if (due == null) return;
            string name = due, old = active;
            var op = dueOperation;
            due = null;
            foreach (var c in Engine.all.ToArray())
                if (c is Transform t && t.parent == null && !t.gameObject.dontDestroyOnLoad) Engine.DestroyNow(t.gameObject);
            active = name;
            scenes[name]();
            op.isDone = true;
            sceneUnloaded?.Invoke(new Scene { name = old });
            sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
        }

        internal static void Clear()
        {
            scenes.Clear();
            active = "";
            due = null;
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        internal override void OnEnableInternal() { current = this; base.OnEnableInternal(); }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public string name { get; internal set; }
        Vector2 value;
        bool pressed;
        int pressedFrame = -1, releasedFrame = -1;

        /// <summary>
        /// Only a Vector2 request gets the stored value, so ReadValue&lt;float&gt;() gives 0 even
        /// while a button is pressed, unlike Unity, which gives the button's value.
        /// </summary>
        public T ReadValue<T>() where T : struct => value is T v ? v : default;
        public bool IsPressed() => pressed;
        public bool WasPressedThisFrame() => pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => releasedFrame == Time.frameCount;

        /// <summary>Host: the value the device gives (a stick or WASD).</summary>
        public void SetValue(Vector2 v) { value = v; SetPressed(v != Vector2.zero); }
        /// <summary>Host: the button goes down or up; the coming frame sees the change.</summary>
        public void SetPressed(bool down)
        {
            if (down == pressed) return;
            pressed = down;
            if (down) pressedFrame = Time.frameCount + 1; else releasedFrame = Time.frameCount + 1;
        }
    }

    public class InputActionMap
    {
        public string name { get; internal set; }
    }

    public class InputActionAsset
    {
        readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();

        /// <summary>"Map/Action" names its map; a bare name is the "Player" map's. An action is made on first use.</summary>
        public InputAction FindAction(string actionNameOrId)
        {
            var key = actionNameOrId.Contains('/') ? actionNameOrId : "Player/" + actionNameOrId;
            if (!actions.TryGetValue(key, out var a)) actions[key] = a = new InputAction { name = key.Substring(key.IndexOf('/') + 1) };
            return a;
        }
        internal bool AnyPressedThisFrame() { foreach (var a in actions.Values) if (a.WasPressedThisFrame()) return true; return false; }
    }

    public static class InputSystem
    {
        public static InputActionAsset actions = new InputActionAsset();
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionMap currentActionMap { get; private set; }
        /// <summary>
        /// Any name makes a new map here, with no lookup and no actions enabled, unlike Unity,
        /// which looks the map up in its actions asset.
        /// </summary>
        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = new InputActionMap { name = mapNameOrId };
    }
}

namespace Unity.Cinemachine
{
    public class CinemachineInputAxisController : UnityEngine.MonoBehaviour
    {
        public List<Controller> Controllers = new List<Controller>();

        [Serializable]
        public class Controller
        {
            public string Name;
            public Reader Input = new Reader();
        }

        [Serializable]
        public class Reader
        {
            public float Gain = 1;
        }
    }
}

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.ScriptableObject { }

    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}
