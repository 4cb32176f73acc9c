// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }

    // Loads run the builder that the host registered for the scene, at the end of the current frame.
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineHost.RequestLoad(sceneName, -1);
        public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestLoad(null, sceneBuildIndex);
        public static Scene GetActiveScene() => EngineHost.activeScene;
    }
}
