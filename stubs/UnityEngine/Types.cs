// A plain stand-in for the Unity engine: values, time, application, window, camera and the plain
// components the scripts use. Nothing is drawn; no physics step runs (the host says what touches).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0, 0, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);

        public static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Log10(float f) => (float)Math.Log10(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static float Round(float f) => (float)Math.Round(f);
    }

    public struct LayerMask
    {
        int mask;

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { mask = mask };
    }

    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static event Action quitting;

        /// <summary>
        /// Only raises quitting and returns, so the process keeps running; Unity's Application.Quit
        /// also shuts the player down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080×1920 until SetResolution; Unity reports the real screen or window size.
        /// </summary>
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        // host: the window's size.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>
        /// First Camera on any object, enabled or not; Unity's Camera.main gives the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => Host.objects.SelectMany(o => o.components.OfType<Camera>()).FirstOrDefault();
    }

    public static class GL
    {
        /// <summary>
        /// Nothing is drawn here: a stand-in for the renderer.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }

    public class SpriteRenderer : Component
    {
        public bool enabled = true;
        public Color color = Color.white;
        public string sortingLayerName = "Default";
    }

    /// <summary>
    /// A placeholder for art: only its name.
    /// </summary>
    public class Sprite : Object
    {
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public class Collider2D : Behaviour
    {
        readonly List<Collider2D> touching = new List<Collider2D>();

        public bool IsTouchingLayers(int layerMask)
        {
            return touching.Any(other => other && (layerMask & (1 << other.gameObject.layer)) != 0);
        }

        // host: says whether this collider and another touch, as a physics step would find.
        public void SetTouching(Collider2D other, bool touches)
        {
            touching.Remove(other);
            other.touching.Remove(this);
            if (touches)
            {
                touching.Add(other);
                other.touching.Add(this);
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}
