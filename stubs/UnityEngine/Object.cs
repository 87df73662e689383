// Stand-in for the Unity engine (not Unity's code): objects, components and behaviours,
// with only the members that the game's scripts call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        public virtual string name { get { return objectName; } set { objectName = value; } }

        /// <summary>
        /// Clones a GameObject with its children and their components, placed at position
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = Clone(original, null);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        static GameObject Clone(GameObject src, Transform parent)
        {
            GameObject go = new GameObject(src.name);
            go.activeSelf = src.activeSelf;
            go.transform.parent = parent;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.rotation = src.transform.rotation;
            foreach (Component c in src.components.Skip(1))
            {
                go.components.Add(c.CloneTo(go));
            }
            foreach (Transform child in src.transform.children)
            {
                Clone(child.gameObject, go.transform);
            }
            return go;
        }

        /// <summary>
        /// Destroys the object with its children at the end of the frame
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Engine.pendingDestroys.Add(obj);
        }

        /// <summary>
        /// First component of type T on an object active in the scene
        /// </summary>
        public static T FindObjectOfType<T>() where T : Component
        {
            return Engine.Active<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Engine.objects.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component CloneTo(GameObject go)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = go;
            return c;
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // World position: the parent's position plus the local offset
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        /// <summary>
        /// Direct child by name, or null
        /// </summary>
        public Transform Find(string childName)
        {
            return children.FirstOrDefault(c => c.name == childName);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Calls the named method after delay seconds of scaled time
        /// </summary>
        public void Invoke(string methodName, float delay)
        {
            Engine.invokes.Add((this, methodName, Time.time + delay));
        }

        /// <summary>
        /// Runs the routine up to its first yield now, then one step a frame
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Engine.coroutines.Add((this, routine));
            }
        }

        internal override Component CloneTo(GameObject go)
        {
            MonoBehaviour c = (MonoBehaviour)base.CloneTo(go);
            c.started = false;
            return c;
        }
    }
}
