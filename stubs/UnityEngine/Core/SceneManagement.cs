// Stand-in for the engine's scene access: the one scene holds every live root GameObject.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() => Lifecycle.Roots();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
