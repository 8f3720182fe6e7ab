// Stand-in for Unity's UnityEngine.SceneManagement: scenes are built by builders the host registers
// (host API, not Unity's: SceneManager.RegisterScene(name, builder)); a scene nobody registered loads empty.
// Loads and unloads happen at the start of the next frame, as in Unity; a Single load destroys the objects
// of the open scenes except those kept with DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int m_Handle;

        public string name => SceneManager.Info(this)?.Name;
        public int buildIndex => SceneManager.Info(this)?.BuildIndex ?? -1;
        public bool isLoaded => SceneManager.Info(this)?.Loaded ?? false;
        public bool IsValid() => SceneManager.Info(this) != null;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (go.transform.parent == null && go.m_Scene.m_Handle == m_Handle)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo
        {
            public string Name;
            public int BuildIndex;
            public bool Loaded;
        }

        static readonly Dictionary<int, SceneInfo> s_Infos = new Dictionary<int, SceneInfo>();
        static readonly List<Scene> s_Open = new List<Scene>();
        static readonly List<KeyValuePair<string, Action>> s_Registry = new List<KeyValuePair<string, Action>>();
        static readonly List<Action> s_Queue = new List<Action>();
        static int s_NextHandle;
        static Scene s_Active, s_Loading;

        internal static Scene DontDestroyScene;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() => Reset();

        public static void RegisterScene(string name, Action builder) => s_Registry.Add(new KeyValuePair<string, Action>(name, builder));

        public static int sceneCount => s_Open.Count;
        public static Scene GetSceneAt(int index) => s_Open[index];
        public static Scene GetActiveScene() => s_Active;
        public static Scene GetSceneByName(string name) => s_Open.Find(s => s.name == name);

        internal static SceneInfo Info(Scene s) => s_Infos.TryGetValue(s.m_Handle, out SceneInfo i) ? i : null;
        internal static Scene SceneForNewObjects => s_Loading.m_Handle != 0 ? s_Loading : s_Active;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        /// <summary>
        /// A build index here is a position in RegisterScene order, and one past the registered
        /// scenes throws ArgumentOutOfRangeException at once; Unity maps it through Build Settings
        /// and logs an error for a bad index.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(s_Registry[sceneBuildIndex].Key, mode);

        /// <summary>
        /// Any name queues a load here; Unity's LoadSceneAsync logs an error and returns null for a
        /// scene not in the build.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            s_Queue.Add(() =>
            {
                Load(sceneName, mode);
                op.Complete();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            s_Queue.Add(() =>
            {
                Unload(scene);
                op.Complete();
            });
            return op;
        }

        internal static void ProcessPending()
        {
            while (s_Queue.Count > 0)
            {
                Action[] batch = s_Queue.ToArray();
                s_Queue.Clear();
                foreach (Action a in batch)
                {
                    EngineLoop.Guard(a, null);
                }
            }
        }

        static Scene NewScene(string name, int buildIndex)
        {
            var scene = new Scene { m_Handle = ++s_NextHandle };
            s_Infos[scene.m_Handle] = new SceneInfo { Name = name, BuildIndex = buildIndex, Loaded = true };
            return scene;
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (Scene open in s_Open.ToArray())
                {
                    Unload(open);
                }
            }
            int index = s_Registry.FindIndex(p => p.Key == name);
            Scene scene = NewScene(name, index);
            s_Open.Add(scene);
            Scene previous = s_Active;
            if (mode == LoadSceneMode.Single || !previous.IsValid())
            {
                s_Active = scene;
            }
            s_Loading = scene;
            try
            {
                EngineLoop.BuildScene(index >= 0 ? s_Registry[index].Value : () => { });
            }
            finally
            {
                s_Loading = default;
            }
            if (s_Active.m_Handle != previous.m_Handle)
            {
                activeSceneChanged?.Invoke(previous, s_Active);
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        /// <summary>
        /// The last open scene can be unloaded here, leaving no active scene, and no sceneUnloaded
        /// event is raised; Unity refuses to unload the last loaded scene and has that event.
        /// </summary>
        static void Unload(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                EngineLoop.DestroyNow(root);
            }
            Info(scene).Loaded = false;
            s_Open.Remove(scene);
            if (s_Active.m_Handle == scene.m_Handle)
            {
                s_Active = s_Open.Count > 0 ? s_Open[0] : default;
            }
        }

        internal static void Reset()
        {
            s_Infos.Clear();
            s_Open.Clear();
            s_Registry.Clear();
            s_Queue.Clear();
            s_Loading = default;
            DontDestroyScene = NewScene("DontDestroyOnLoad", -1);
            s_Active = NewScene("Untitled", -1);
            s_Open.Add(s_Active);
        }
    }
}
