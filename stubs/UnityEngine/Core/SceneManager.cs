// Part of the stand-in for Unity's engine: SceneManager. Scenes are built by C# builders the host
// registered (Engine.RegisterScene); loading runs the builder on the next frame, then activates its
// objects; unloading destroys the objects that scene's builder created.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Engine.LoadSceneAsync(sceneName, mode == LoadSceneMode.Single);

        public static bool UnloadScene(string sceneName) => Engine.UnloadScene(sceneName);
    }
}
