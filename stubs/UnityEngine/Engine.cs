// Stands in for the Unity engine: time, screen, application, scenes, and the player loop that the
// host drives one frame at a time (Engine is the host's side; the engine has no such class).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => 1f / 60;
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
        /// <summary>Raised by Quit; the host ends the program.</summary>
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }

    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<Collider> colliders = new();
        internal static readonly List<Object> doomed = new();
        static readonly List<Action> scenes = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        internal static int activeScene, pendingScene = -1;
        public static int frameCount { get; private set; }

        /// <summary>Registers a scene's build step under the next build index.</summary>
        public static int AddScene(Action build) { scenes.Add(build); return scenes.Count - 1; }

        /// <summary>Destroys every object, then builds the scene anew.</summary>
        public static void Load(int buildIndex)
        {
            foreach (var o in objects.ToArray()) if (o.transform.parent == null) DestroyTree(o);
            objects.Clear(); behaviours.Clear(); colliders.Clear(); doomed.Clear();
            activeScene = buildIndex; pendingScene = -1; scenes[buildIndex]();
        }

        /// <summary>One frame: Start where due, then Update, LateUpdate and OnGUI on every active behaviour;
        /// then what was destroyed goes, and a scene asked for is loaded.</summary>
        public static void Frame()
        {
            frameCount++; Time.time += Time.deltaTime;
            foreach (var b in Live()) if (!b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in Live()) Send(b, "Update");
            foreach (var b in Live()) Send(b, "LateUpdate");
            GUI.drawn.Clear();
            foreach (var b in Live()) Send(b, "OnGUI");
            GUI.click = null;
            foreach (var o in doomed.ToArray())
            {
                if (o is GameObject g) DestroyTree(g);
                else if (o is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
                else o.destroyed = true;
            }
            doomed.Clear(); objects.RemoveAll(o => o.destroyed); behaviours.RemoveAll(b => b.destroyed); colliders.RemoveAll(c => c.destroyed);
            if (pendingScene >= 0) Load(pendingScene);
            ButtonControl.EndFrame();
        }

        /// <summary>The host's window gains or loses focus.</summary>
        public static void Focus(bool focused) { foreach (var b in Live()) Send(b, "OnApplicationFocus", focused); }

        static List<MonoBehaviour> Live() => behaviours.FindAll(b => b.enabled && !b.destroyed && b.gameObject.activeInHierarchy);

        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method)) messages[key] = method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(b, args.Length == 0 ? null : args);
        }

        static void DestroyTree(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var child in g.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in g.components) { if (c is MonoBehaviour b) Send(b, "OnDestroy"); c.destroyed = true; }
            g.destroyed = true; g.transform.SetParent(null, false);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public int buildIndex { get; internal set; } }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new() { buildIndex = Engine.activeScene };
        /// <summary>Loads at the end of the frame: every object is destroyed, then the scene is built again.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;
    }
}
