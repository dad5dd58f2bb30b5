// A stand-in for the Unity engine, not Unity's code: the scene objects, components and behaviours that the SDK
// and the example use. Behaviours get Unity's messages (Awake, Start, Update, OnDestroy, OnApplicationPause),
// found by reflection, from AddComponent, Destroy and the StandInHost player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad, destroyed;
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            lock (scene) scene.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            lock (scene) components.Add(component);
            component.Send("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            lock (scene) return (T)components.Find(c => c is T);
        }

        public static Component FindObjectOfType(Type type)
        {
            foreach (var component in Components())
                if (type.IsInstanceOfType(component)) return component;
            return null;
        }

        internal static GameObject[] Live()
        {
            lock (scene) return scene.ToArray();
        }

        internal static Component[] Components()
        {
            lock (scene) return scene.SelectMany(o => o.components).ToArray();
        }

        internal void Destroy()
        {
            lock (scene)
            {
                if (destroyed) return;
                destroyed = true;
                scene.Remove(this);
            }
            foreach (var component in components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (behaviour != null) behaviour.StopAllCoroutines();
                component.Send("OnDestroy");
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public static void DontDestroyOnLoad(GameObject target)
        {
            target.keptOnLoad = true;
        }

        public static void Destroy(GameObject target)
        {
            target.Destroy();
        }

        /// <summary>Calls the message method of that name, if the component's class has one; like Unity, an
        /// exception it throws is logged and play goes on.</summary>
        internal void Send(string message, params object[] args)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) return;
            try { method.Invoke(this, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }

    public class MonoBehaviour : Component
    {
        class Routine
        {
            internal IEnumerator body;
            internal float resumeAt;
        }

        readonly List<Routine> routines = new List<Routine>();
        internal bool started;

        /// <summary>Runs the coroutine up to its first yield now and on from there once a frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var added = new Routine { body = routine };
            lock (routines) routines.Add(added);
            Step(added);
        }

        public void StopAllCoroutines()
        {
            lock (routines) routines.Clear();
        }

        internal void StepCoroutines()
        {
            Routine[] running;
            lock (routines) running = routines.ToArray();
            foreach (var routine in running)
                if (Time.time >= routine.resumeAt) Step(routine);
        }

        void Step(Routine routine)
        {
            bool more;
            try { more = routine.body.MoveNext(); }
            catch (Exception e) { Debug.LogError(e); more = false; }
            var wait = more ? routine.body.Current as WaitForSeconds : null;
            if (wait != null) routine.resumeAt = Time.time + wait.seconds;
            if (!more) lock (routines) routines.Remove(routine);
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

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public class Texture
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size of a PNG from its header; the stand-in keeps no pixels. False, with the size
        /// unchanged, for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            return true;
        }

        static int BigEndian(byte[] data, int at)
        {
            return data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
        }
    }

    public class Shader
    {
        /// <summary>The stand-in draws nothing and so holds no shaders: every name is not found.</summary>
        public static Shader Find(string name)
        {
            return null;
        }
    }
}
