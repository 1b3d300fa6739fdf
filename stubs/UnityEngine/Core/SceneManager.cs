// Stand-in for UnityEngine.SceneManagement: loaded scenes, Single/Additive and async loads. A scene's
// content comes from a builder registered for its name (RegisterBuilder); an unregistered name loads empty.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal sealed class SceneData
    {
        internal int handle;
        internal string name;
        internal string path;
        internal int buildIndex;
        internal bool isLoaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(SceneData data)
        {
            _handle = data?.handle ?? 0;
        }

        internal SceneData Data => SceneManager.Lookup(_handle);

        public int handle => _handle;

        public string name => Data?.name;

        public string path => Data?.path;

        public int buildIndex => Data?.buildIndex ?? -1;

        public bool isLoaded => Data?.isLoaded ?? false;

        public bool IsValid() => Data != null && Data.isLoaded;

        public GameObject[] GetRootGameObjects()
        {
            SceneData data = Data;
            return GameObject.s_live.Where(g => !g._destroyed && g.transform.parent == null && g._scene == data && data != null).ToArray();
        }

        public bool Equals(Scene other) => _handle == other._handle;

        public override bool Equals(object obj) => obj is Scene s && Equals(s);

        public override int GetHashCode() => _handle;

        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;

        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action<Scene>> s_builders = new Dictionary<string, Action<Scene>>();
        private static readonly List<string> s_buildOrder = new List<string>();
        private static readonly Dictionary<int, SceneData> s_all = new Dictionary<int, SceneData>();
        private static readonly List<SceneData> s_loaded = new List<SceneData>();
        private static readonly List<(int dueFrame, Action action, AsyncOperation op)> s_pending = new List<(int, Action, AsyncOperation)>();
        private static int s_nextHandle;
        private static SceneData s_active;
        private static SceneData s_building;

        static SceneManager()
        {
            ResetScenes();
        }

        internal static SceneData DontDestroyScene { get; private set; }

        internal static SceneData SceneForNewObject => s_building ?? s_active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => s_loaded.Count;

        public static void RegisterBuilder(string sceneName, Action<Scene> build)
        {
            s_builders[sceneName] = build;
            if (!s_buildOrder.Contains(sceneName))
            {
                s_buildOrder.Add(sceneName);
            }
        }

        internal static SceneData Lookup(int handle) => s_all.TryGetValue(handle, out SceneData d) ? d : null;

        public static Scene GetActiveScene() => new Scene(s_active);

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded)
            {
                return false;
            }
            s_active = data;
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(s_loaded[index]);

        public static Scene GetSceneByName(string name) => new Scene(s_loaded.FirstOrDefault(s => s.name == name || s.path == name));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // Any GameObject, child or root, is accepted, and only that object's own scene field
            // changes; Unity accepts only root GameObjects here.
            go._scene = scene.Data;
        }

        /// <summary>
        /// Build indices follow the order of RegisterBuilder calls, and an index past that list
        /// throws, where Unity logs an error that the scene is not in the build settings.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene(s_buildOrder[sceneBuildIndex], LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(s_buildOrder[sceneBuildIndex], mode);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        // Inside a frame the load happens at the end of that frame, as in Unity; outside one it happens at once.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (EngineLoop.s_inFrame)
            {
                s_pending.Add((Time.frameCount, () => LoadNow(sceneName, mode), new AsyncOperation()));
            }
            else
            {
                LoadNow(sceneName, mode);
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add((Time.frameCount + 1, () => LoadNow(sceneName, mode), op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded)
            {
                return null;
            }
            // Unlike Unity, which refuses to unload the last loaded scene, any loaded scene can be
            // queued for unloading here.
            var op = new AsyncOperation();
            s_pending.Add((Time.frameCount + 1, () => Unload(data), op));
            return op;
        }

        internal static void ProcessPending()
        {
            foreach (var p in s_pending.ToArray())
            {
                if (Time.frameCount < p.dueFrame || !p.op.allowSceneActivation)
                {
                    // Progress jumps straight to 0.9 while the load waits, and the load then runs
                    // whole within one call; in Unity progress rises as the scene streams in and
                    // holds at 0.9 only while allowSceneActivation is false.
                    p.op.progress = 0.9f;
                    continue;
                }
                s_pending.Remove(p);
                p.action();
                p.op.Complete();
            }
        }

        private static SceneData NewScene(string name)
        {
            var data = new SceneData
            {
                handle = ++s_nextHandle,
                name = name,
                path = "Assets/Scenes/" + name + ".unity",
                buildIndex = s_buildOrder.IndexOf(name),
                isLoaded = true
            };
            s_all[data.handle] = data;
            return data;
        }

        private static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_loaded.ToArray())
                {
                    Unload(old);
                }
                Time.s_levelLoadTime = Time.s_time;
            }
            SceneData data = NewScene(sceneName);
            s_loaded.Add(data);
            if (mode == LoadSceneMode.Single || s_active == null)
            {
                s_active = data;
            }
            s_builders.TryGetValue(sceneName, out Action<Scene> build);
            if (build == null)
            {
                Debug.LogWarning("Scene '" + sceneName + "' has no builder; it loads empty.");
            }
            using (GameObject.DeferActivation())
            {
                SceneData previous = s_building;
                s_building = data;
                try
                {
                    build?.Invoke(new Scene(data));
                }
                finally
                {
                    s_building = previous;
                }
            }
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        private static void Unload(SceneData data)
        {
            if (!data.isLoaded)
            {
                return;
            }
            foreach (GameObject go in new Scene(data).GetRootGameObjects())
            {
                Object.DestroyNow(go);
            }
            data.isLoaded = false;
            s_loaded.Remove(data);
            if (s_active == data)
            {
                s_active = s_loaded.FirstOrDefault();
            }
            sceneUnloaded?.Invoke(new Scene(data));
        }

        internal static void ResetScenes()
        {
            s_all.Clear();
            s_loaded.Clear();
            s_pending.Clear();
            s_building = null;
            DontDestroyScene = NewScene("DontDestroyOnLoad");
            DontDestroyScene.path = "";
            s_active = NewScene("Untitled");
            s_loaded.Add(s_active);
        }
    }
}
