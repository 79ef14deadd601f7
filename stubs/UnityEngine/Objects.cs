// Stand-in for the Unity engine (namespace UnityEngine): objects, components, transforms and
// behaviours with Unity's activation rules, only what the game's scripts call. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8 }
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum Space { World = 0, Self = 1 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type argument is ignored, so adding a script here never adds the components it
        /// requires, whereas Unity adds any missing required component when the script is added.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags;

        // Destroyed objects compare equal to null and convert to false, as in Unity.
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static Object Instantiate(Object original) { return World.Clone(original); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            go.keep = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keep;
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            World.objects.Add(this);
            transform = (Transform)Attach(new Transform());
            foreach (var t in components) { AddComponent(t); }
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfFlag && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfFlag == value) { return; }
            activeSelfFlag = value;
            World.Refresh(this);
        }

        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is MonoBehaviour b) { World.RefreshBehaviour(b); }
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (var b in components.OfType<MonoBehaviour>().ToArray())
                {
                    received |= World.Call(b, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.Log("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// The options argument is only passed on and never checked, because each object is
        /// messaged with DontRequireReceiver. No missing-receiver message is ever logged here,
        /// unlike Unity with RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, SendMessageOptions.DontRequireReceiver);
            foreach (var child in transform.children.ToArray())
            {
                child.gameObject.BroadcastMessage(methodName, options);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }

        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
    }

    /// <summary>
    /// World position is the parent's position plus the local one; rotation is an angle around z.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// World position here is the parent's world position plus the local one, with no parent
        /// rotation or scale applied. Unity transforms localPosition by both.
        /// </summary>
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.position + localPosition; }
            set { localPosition = parentT == null ? value : value - parentT.position; }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : new Quaternion(parentT.rotation.z + localRotation.z); }
            set { localRotation = parentT == null ? value : new Quaternion(value.z - parentT.rotation.z); }
        }

        /// <summary>
        /// Keeps the world position, and activates or deactivates the object with its new parent.
        /// </summary>
        public Transform parent
        {
            get { return parentT; }
            set
            {
                if (gameObject.destroyed || ReferenceEquals(parentT, value)) { return; }
                Vector3 pos = position;
                Quaternion rot = rotation;
                SetParent(value);
                position = pos;
                rotation = rot;
                World.Refresh(gameObject);
            }
        }

        internal void SetParent(Transform value)
        {
            if (parentT != null) { parentT.children.Remove(this); }
            parentT = value;
            if (value != null) { value.children.Add(this); }
        }

        public void Translate(float x, float y, float z) { localPosition += new Vector3(x, y, z); }
        /// <summary>
        /// The relativeTo argument is ignored and the offset is always added to localPosition. In
        /// Unity, Space.Self moves along the object's own rotated axes.
        /// </summary>
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(x, y, z); }
        /// <summary>
        /// Only axis.z is used, so a rotation about x or y does nothing here, unlike Unity, which
        /// rotates around any axis.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) { localRotation = new Quaternion(localRotation.z + axis.z * angle); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                enabledFlag = value;
                if (this is MonoBehaviour b) { World.RefreshBehaviour(b); }
            }
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal string methodName;
        internal double resumeAt;
        internal int lastFrame;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, isOn, started;
        internal List<Coroutine> coroutines = new List<Coroutine>();
        internal List<KeyValuePair<string, double>> invokes = new List<KeyValuePair<string, double>>();

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            // A name with no matching method is not checked in this stub, so method is null and
            // the next line throws, whereas Unity logs an error that the coroutine couldn't be
            // started.
            var method = World.FindMethod(GetType(), methodName);
            var args = method.GetParameters().Length == 1 ? new[] { value } : null;
            return StartCoroutine((IEnumerator)method.Invoke(this, args), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { routine = routine, methodName = methodName };
            coroutines.Add(co);
            World.Step(this, co);
            return co;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in coroutines.Where(c => c.methodName == methodName)) { co.done = true; }
            coroutines.RemoveAll(c => c.done);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines) { co.done = true; }
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new KeyValuePair<string, double>(methodName, World.time + time));
        }

        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.Key == methodName); }

        public bool IsInvoking(string methodName) { return invokes.Any(i => i.Key == methodName); }
    }
}
