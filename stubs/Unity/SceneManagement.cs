// Stands in for Unity's UnityEngine.SceneManagement (scene switching at the end of the frame) and
// UnityEngine.Events.UnityAction.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static string active = "";
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        /// <summary>
        /// In Unity some scene is always active, but here the name is empty until Loaded runs.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { name = active };

        internal static void Loaded(string name)
        {
            active = name;
            sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
        }
        internal static void Reset()
        {
            active = "";
            sceneLoaded = null;
        }
    }
}
