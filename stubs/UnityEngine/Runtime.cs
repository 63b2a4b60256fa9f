// Stand-in for Unity's runtime services (UnityEngine.CoreModule, AnimationModule, IMGUIModule): Time, Random,
// Debug, coroutine waits, Camera, Screen, Cursor, GUILayout's button, textures and the Animator with its
// override controller. Nothing is drawn or played: the Animator keeps its float parameters and has no
// clips, so no root motion.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // One fixed step a frame.
    public static class Time
    {
        internal static int frameCount;
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static float time => frameCount * 0.02f;
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
    }

    // A line on standard error.
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message ?? "Null");
    }

    public class Coroutine { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Texture2D : Object { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        public Ray ScreenPointToRay(Vector3 position)
        {
            float half = Screen.height / 2f, k = MathF.Tan(fieldOfView * MathF.PI / 360) / half;
            var direction = new Vector3((position.x - Screen.width / 2f) * k, (position.y - half) * k, 1);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class GUILayout
    {
        // True in the OnGUI pass after the host clicked a button with that text.
        public static bool Button(string text) => World.clicks.Contains(text);
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimationClip : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly RuntimeAnimatorController controller;
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            this.controller = controller;
            name = controller?.name;
        }

        // The clip that plays in place of the named one; an override controller of an override
        // controller keeps the inner one's clips where it sets none.
        public AnimationClip this[string name]
        {
            get => clips.TryGetValue(name, out var clip) ? clip : (controller as AnimatorOverrideController)?[name];
            set => clips[name] = value;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public Vector3 velocity => Vector3.zero;
        public Quaternion rootRotation => transform.rotation;

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out var value) ? value : 0;
    }
}
