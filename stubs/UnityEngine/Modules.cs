// A plain stand-in for the Unity engine's UI, audio mixer, scene manager and TextMeshPro: it keeps
// their values; nothing is drawn or heard, and a scene is only a name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    /// <summary>
    /// A host presses it only while it is enabled.
    /// </summary>
    public class Button : Behaviour
    {
    }

    public class Slider : Behaviour
    {
        float current;
        public float minValue = 0;
        public float maxValue = 1;

        public float value
        {
            get => current;
            set => current = Math.Clamp(value, minValue, maxValue);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Scene activeScene;
        static readonly List<(string sceneName, AsyncOperation operation)> loads = new List<(string, AsyncOperation)>();

        public static Scene GetActiveScene() => activeScene;

        /// <summary>
        /// The load is done on the next frame, when the scene becomes the active one. No scene files
        /// exist, so the objects stay as they are.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation operation = new AsyncOperation();
            loads.Add((sceneName, operation));
            return operation;
        }

        internal static void FinishLoads()
        {
            foreach ((string sceneName, AsyncOperation operation) in loads)
            {
                activeScene.name = sceneName;
                operation.isDone = true;
            }
            loads.Clear();
        }
    }
}

namespace TMPro
{
    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;
    }

    public class TextMeshProUGUI : Behaviour
    {
        public string text;
        public Color color = Color.white;
        public VertexGradient colorGradient = new VertexGradient { topLeft = Color.white, topRight = Color.white, bottomLeft = Color.white, bottomRight = Color.white };
    }
}
