// Stands in for Unity's SceneManager: the host's Engine.Load sets up the scene that LoadScene asks for.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        internal static int active;
        internal static int? toLoad;
        public static void LoadScene(int sceneBuildIndex) => toLoad = sceneBuildIndex;
        public static Scene GetActiveScene() => new() { buildIndex = active };
    }
}
