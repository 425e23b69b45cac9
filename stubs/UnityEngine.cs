// Stand-in for the Unity engine (UnityEngine), which cannot run here: the objects and components
// that the game's scripts use, with only the members they call. EngineLoop.cs runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; a destroyed object compares equal to null and is false as a bool.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        public string name;

        static bool IsNull(Object obj) => obj is null || obj.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => !IsNull(obj);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Clones a GameObject with fresh copies of its components, placed at position and added to the
        /// scene; its behaviours get their own Start.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject;
            GameObject clone = new GameObject(source.name + "(Clone)");
            clone.tag = source.tag;
            clone.SetActive(source.activeSelf);
            clone.transform.position = position;
            clone.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                clone.Attach(component.Copy());
            }
            return clone as T;
        }

        /// <summary>
        /// Destroys a GameObject with all its components, or one component alone.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.components.ForEach(c => c.destroyed = true);
                EngineLoop.scene.Remove(gameObject);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        /// <summary>
        /// A new object is active and in the scene.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            EngineLoop.scene.Add(this);
        }

        public static GameObject Find(string name) => EngineLoop.scene.FirstOrDefault(go => go.activeSelf && go.name == name);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        public T GetComponent<T>() where T : Component => components.FirstOrDefault(c => c is T && !c.destroyed) as T;

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// A script; the frame loop calls its Start, FixedUpdate and OnTriggerEnter2D by name, as Unity does.
    /// </summary>
    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => EngineLoop.Run(routine);

        internal override Component Copy()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy.started = false;
            return copy;
        }

        internal void Send(string message, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    /// <summary>
    /// MovePosition takes effect in the next physics step; position reads where the body is now.
    /// </summary>
    public class Rigidbody2D : Component
    {
        internal Vector2? nextPosition;

        public Vector2 position => transform.position;

        public void MovePosition(Vector2 position) => nextPosition = position;
    }

    public class Collider2D : Component
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    /// <summary>
    /// A picture; here only its name.
    /// </summary>
    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Playing writes the clip's name to the console.
    /// </summary>
    public class AudioSource : Component
    {
        public AudioClip clip;

        public void Play() => Console.WriteLine("Sound: " + clip.name);
    }

    public class Canvas : Component
    {
        public bool enabled = true;
    }
}
