// Stands in for the Unity engine: the player loop that the host calls a frame at a time, time, input and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop. Each frame: a scene load asked for in the last frame, Awake for each new component in the order
    /// they were created, then FixedUpdate, Update and the coroutines due, on active objects only.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Component> components = new();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeTime)> coroutines = new();

        public static void RunFrame()
        {
            SceneManagement.SceneManager.LoadRequestedScene();
            Time.time += Time.fixedDeltaTime;
            Input.NextFrame();

            foreach (var component in Live())
            {
                if (!component.awoken)
                {
                    component.awoken = true;
                    Call(component, "Awake");
                }
            }
            foreach (var component in Live())
            {
                Call(component, "FixedUpdate");
            }
            foreach (var component in Live())
            {
                Call(component, "Update");
            }
            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutine.owner && coroutine.owner.gameObject.activeInHierarchy && Time.time >= coroutine.resumeTime)
                {
                    coroutines.Remove(coroutine);
                    Resume(coroutine.owner, coroutine.routine);
                }
            }
        }

        internal static void Unload()
        {
            components.ForEach(component => Object.Destroy(component.gameObject));
            components.Clear();
            coroutines.Clear();
        }

        internal static void Call(Component target, string method, object arg = null)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = target.GetType(); type != typeof(Component); type = type.BaseType)
            {
                var info = type.GetMethod(method, flags);
                if (info != null)
                {
                    info.Invoke(target, BindingFlags.DoNotWrapExceptions, null, info.GetParameters().Length == 0 ? null : new[] { arg }, null);
                    return;
                }
            }
        }

        private static IEnumerable<Component> Live() => components.FindAll(component => component && component.gameObject.activeInHierarchy);

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add((owner, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0.0f)));
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }

        // One fixed step a frame, a binary fraction of a second so that steps add up exactly.
        public static float fixedDeltaTime => 1.0f / 64.0f;
        public static float deltaTime => fixedDeltaTime;
    }

    public enum KeyCode
    {
        A,
        D,
        R,
        S,
        W,
        Z,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        LeftControl,
    }

    public static class Input
    {
        private static HashSet<KeyCode> next = new(), held = new(), heldBefore = new();

        /// <summary>
        /// The host's call: the keys held from the next frame on.
        /// </summary>
        public static void SetHeldKeys(IEnumerable<KeyCode> keys) => next = new(keys);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);

        internal static void NextFrame()
        {
            heldBefore = held;
            held = new(next);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new();
        private static Scene activeScene;
        private static string requestedScene;

        /// <summary>
        /// The host's call: what builds the scene of that name, as the engine loads a scene file.
        /// </summary>
        public static void RegisterScene(string sceneName, Action build) => builders[sceneName] = build;

        public static Scene GetActiveScene() => activeScene;

        public static void LoadScene(string sceneName) => requestedScene = sceneName;

        internal static void LoadRequestedScene()
        {
            if (requestedScene == null)
            {
                return;
            }
            Engine.Unload();
            activeScene = new() { name = requestedScene };
            requestedScene = null;
            builders[activeScene.name]();
        }
    }
}
