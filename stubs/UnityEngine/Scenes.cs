// Stand-in for Unity's scene loading (SceneManager, AsyncOperation), written for this
// project: scenes are the player's registered builders, switched by the Engine.
namespace UnityEngine
{
    /// <summary>
    /// A pending scene switch; progress goes 0, 0.3, 0.6, 0.9 over the frames before it.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal int mSteps;

        public float progress => new[] { 0f, 0.3f, 0.6f, 0.9f, 1f }[mSteps];
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Switches at the end of the frame; the old scene's objects are destroyed.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(sceneName, false);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Engine.RequestScene(sceneName, true);
        }
    }
}
