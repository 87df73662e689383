// Stand-in for the Unity engine (not Unity's code): the frame loop, time and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop that Unity runs: the host registers the scenes and steps the frames
    /// </summary>
    public static class Engine
    {
        public const float FrameSeconds = 1f / 60f;
        public static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> pendingDestroys = new List<GameObject>();
        internal static readonly List<(MonoBehaviour mb, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(MonoBehaviour mb, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        internal static AsyncOperation loading;
        internal static int sceneToLoad = -1;
        internal static int activeScene = -1;

        /// <summary>
        /// Empties the scene and the queues, as at the program's start
        /// </summary>
        public static void Clear()
        {
            objects.Clear();
            pendingDestroys.Clear();
            invokes.Clear();
            coroutines.Clear();
            loading = null;
            sceneToLoad = activeScene = -1;
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Runs one frame: physics, Start, Update, due Invokes, coroutines, destroys, scene swap
        /// </summary>
        public static void Frame()
        {
            Time.deltaTime = FrameSeconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Physics.Step();

            List<MonoBehaviour> behaviours = Active<MonoBehaviour>().ToList();
            foreach (MonoBehaviour mb in behaviours.Where(b => !b.started))
            {
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (MonoBehaviour mb in behaviours.Where(b => b.gameObject.activeInHierarchy))
            {
                Call(mb, "Update");
            }

            foreach (var inv in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (!inv.mb.gameObject.destroyed)
                {
                    Call(inv.mb, inv.method);
                }
            }
            foreach (var co in coroutines.ToList())
            {
                if (co.mb.gameObject.destroyed || !co.routine.MoveNext())
                {
                    coroutines.Remove(co);
                }
            }

            if (loading != null)
            {
                loading.progress = Math.Min(0.9f, loading.progress + 0.3f);
                if (loading.progress >= 0.9f && loading.allowSceneActivation)
                {
                    sceneToLoad = loading.sceneIndex;
                    loading.isDone = true;
                    loading = null;
                }
            }

            foreach (GameObject go in pendingDestroys.ToList())
            {
                DestroyNow(go);
            }
            pendingDestroys.Clear();

            if (sceneToLoad >= 0)
            {
                foreach (GameObject go in objects.ToList())
                {
                    DestroyNow(go);
                }
                invokes.Clear();
                coroutines.Clear();
                activeScene = sceneToLoad;
                sceneToLoad = -1;
                scenes[activeScene].build();
            }
        }

        /// <summary>
        /// Runs frames for the given seconds of unscaled time
        /// </summary>
        public static void Run(float seconds)
        {
            for (int i = 0; i < (int)Math.Round(seconds / FrameSeconds); i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Components of type T on the objects active in the scene
        /// </summary>
        internal static IEnumerable<T> Active<T>() where T : Component
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>());
        }

        /// <summary>
        /// Calls a behaviour's method by name, private or public, as Unity does; errors are logged
        /// </summary>
        internal static void Call(MonoBehaviour mb, string method, params object[] args)
        {
            MethodInfo m = mb.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                m?.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException.GetType().Name + " in " + mb.GetType().Name + "." + method + ": " + e.InnerException.Message);
            }
        }

        static void DestroyNow(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList())
            {
                DestroyNow(child.gameObject);
            }
            go.destroyed = true;
            go.transform.parent = null;
            objects.Remove(go);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public class AsyncOperation
    {
        internal int sceneIndex;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public static class SceneManager
    {
        /// <summary>
        /// Swaps to the scene at the end of the frame
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.sceneToLoad = sceneBuildIndex;
        }

        /// <summary>
        /// Loads the named scene over a few frames; it swaps once allowSceneActivation is true
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Engine.loading = new AsyncOperation { sceneIndex = Engine.scenes.FindIndex(s => s.name == sceneName) };
            return Engine.loading;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.scenes[Engine.activeScene].name, buildIndex = Engine.activeScene };
        }
    }
}
