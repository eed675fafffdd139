// A plain stand-in for the Unity engine: objects, components, behaviours, coroutines and the frame
// loop. Nothing is drawn or heard; the host (the example or a test) builds the scene and runs frames.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Takes a GameObject, its components and its children out of the scene at once, so they
        /// leave Find, updates and coroutines.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                Host.objects.Remove(gameObject);
                foreach (Component component in gameObject.components)
                {
                    component.destroyed = true;
                }
                foreach (Transform child in gameObject.transform.children)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// No scene files exist and a load keeps every object, so there is nothing to keep apart.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static GameObject Instantiate(GameObject original)
        {
            GameObject clone = new GameObject(original.name + "(Clone)") { layer = original.layer };
            clone.activeSelf = false;
            clone.transform.position = original.transform.position;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component copy = (Component)component.MemberwiseClone();
                copy.gameObject = clone;
                if (copy is MonoBehaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                }
                clone.components.Add(copy);
            }
            clone.SetActive(original.activeSelf);
            return clone;
        }

        static bool IsNull(Object obj) => obj is null || obj.destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y) => x is null ? IsNull(y) : y is null ? IsNull(x) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object obj) => !IsNull(obj);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        public int layer;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.objects.Add(this);
        }

        public static GameObject Find(string name) => Host.objects.FirstOrDefault(o => o.name == name);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            AwakeBehaviours();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// host: behaviours of an inactive object get Awake when it is activated, so a host sets
        /// their serialized fields in between, as a scene load does.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            AwakeBehaviours();
        }

        /// <summary>
        /// host: calls the named method of each behaviour, private ones too, as Unity's messages do.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                behaviour.Call(methodName, value);
            }
        }

        void AwakeBehaviours()
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                if (activeSelf && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    behaviour.Call("Awake");
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// This object first, then its children in order, each with its own children.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => transform.Hierarchy().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 position;

        // host
        public void SetParent(Transform parent)
        {
            parent.children.Add(this);
        }

        internal IEnumerable<Transform> Hierarchy() => new[] { this }.Concat(children.SelectMany(c => c.Hierarchy()));
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// Runs the coroutine at once up to its first yield; the frame loop resumes it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Host.Coroutine coroutine = new Host.Coroutine { owner = this, routine = routine };
            Host.coroutines.Add(coroutine);
            coroutine.Step();
        }

        public void StopCoroutine(IEnumerator routine) => Host.coroutines.RemoveAll(c => c.owner == this && c.routine == routine);
        public void StopAllCoroutines() => Host.coroutines.RemoveAll(c => c.owner == this);

        internal void Call(string methodName, params object[] args)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    /// <summary>
    /// host: the engine's frame loop, run by the example or a test.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static int frameCount;

        internal class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            int frame;
            double resumeTime;

            public bool Ready => owner && frame < frameCount && Time.now >= resumeTime;

            public void Step()
            {
                if (!routine.MoveNext())
                {
                    coroutines.Remove(this);
                    return;
                }
                frame = frameCount;
                resumeTime = routine.Current is WaitForSeconds wait ? Time.now + wait.seconds : 0;
            }
        }

        /// <summary>
        /// Runs one frame of the given seconds: scaled time grows, scene loads asked for earlier
        /// finish, then Start, Update, and the coroutines that are due resume.
        /// </summary>
        public static void Frame(float seconds)
        {
            frameCount++;
            Time.now += seconds * Time.timeScale;
            SceneManager.FinishLoads();

            MonoBehaviour[] behaviours = objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour && behaviour.awoken && behaviour.enabled && !behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour && behaviour.started && behaviour.enabled)
                {
                    behaviour.Call("Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutines.Contains(coroutine) && coroutine.Ready)
                {
                    coroutine.Step();
                }
            }
        }
    }
}
