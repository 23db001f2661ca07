// Stands in for the Unity engine (UnityEngine.CoreModule): objects, components and the attributes that the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        public static void Destroy(Object obj)
        {
            // Marks the object destroyed at once, unlike Unity, which destroys it after the
            // current Update loop.
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.components.ForEach(component => component.destroyed = true);
            }
        }

        /// <summary>
        /// Clones the GameObject of a component, with a copy of each of its components, and returns the copy of that one.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Component
        {
            // Unlike Unity, children and the Transform's position are not copied. Fields that
            // refer to the original's components still point there after this shallow copy, and
            // Awake waits for the next frame instead of running inside Instantiate.
            var clone = new GameObject(original.name + "(Clone)");
            foreach (var component in original.gameObject.components)
            {
                if (component is not Transform)
                {
                    clone.Attach((Component)component.MemberwiseClone());
                }
            }
            return clone.GetComponent<T>();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        protected bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;
        public bool CompareTag(string tag) => this.tag == tag;
        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        public T GetComponent<T>()
        {
            foreach (var component in components)
            {
                if (component is T found && component)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>
        /// Calls the method of that name on each component that has one, non-public ones included.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A name that no component has does nothing here, unlike Unity, which by default logs
            // an error when a message finds no receiver.
            foreach (var component in components.ToArray())
            {
                Engine.Call(component, methodName, value);
            }
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            component.awoken = false;
            components.Add(component);
            Engine.components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
    }

    /// <summary>
    /// Position and rotation only; a child's position is its parent's plus its local position (no rotation or scale applied).
    /// </summary>
    public class Transform : Component
    {
        internal Transform parent;
        protected readonly List<Transform> children = new();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; }
        public int childCount => children.Count;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var worldPosition = position;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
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

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("warning: " + message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// Stores nothing, so AddComponent adds no required component, unlike Unity, which adds it.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
