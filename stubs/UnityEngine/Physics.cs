// Stand-in for Unity's physics (not Unity's code): bodies fall straight down under gravity and
// stop on the first collider below them. Nothing turns, topples or slides.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        internal float fallSpeed;
        internal BoxCollider restingOn;
    }

    /// <summary>
    /// A box whose bottom face sits at the object's position, centred on it sideways
    /// </summary>
    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal float top { get { return transform.position.y + size.y; } }

        internal bool OverlapsSideways(BoxCollider other)
        {
            Vector3 a = transform.position, b = other.transform.position;
            return Mathf.Abs(a.x - b.x) < (size.x + other.size.x) / 2 && Mathf.Abs(a.z - b.z) < (size.z + other.size.z) / 2;
        }
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public static class Physics
    {
        public const float gravity = 9.81f;

        /// <summary>
        /// Moves each falling body one frame down and lands it on what it reaches
        /// </summary>
        internal static void Step()
        {
            List<BoxCollider> colliders = Engine.Active<BoxCollider>().ToList();
            foreach (Rigidbody body in Engine.Active<Rigidbody>().Where(b => !b.isKinematic).ToList())
            {
                // Falls again once what held it is destroyed or hidden
                if (body.restingOn != null && !colliders.Contains(body.restingOn))
                {
                    body.restingOn = null;
                }
                if (body.restingOn != null)
                {
                    continue;
                }
                BoxCollider own = body.GetComponent<BoxCollider>();
                Vector3 pos = body.transform.position;
                body.fallSpeed += gravity * Time.deltaTime;
                float newY = pos.y - body.fallSpeed * Time.deltaTime;
                BoxCollider below = own == null ? null : colliders
                    .Where(c => c != own && c.top <= pos.y + 0.001f && c.top >= newY && own.OverlapsSideways(c))
                    .OrderByDescending(c => c.top).FirstOrDefault();
                pos.y = below == null ? newY : below.top;
                body.transform.position = pos;
                if (below != null)
                {
                    body.fallSpeed = 0f;
                    body.restingOn = below;
                    SendCollision(body.gameObject, below.gameObject);
                    SendCollision(below.gameObject, body.gameObject);
                }
            }
        }

        static void SendCollision(GameObject to, GameObject other)
        {
            foreach (MonoBehaviour mb in to.components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Call(mb, "OnCollisionEnter", new Collision { gameObject = other });
            }
        }
    }
}
