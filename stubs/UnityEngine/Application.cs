// Stand-in for Unity's Application and Debug, written for this project: the data folder, urls,
// quitting, the old level-loading calls and log lines, all printed through Engine.Print.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// The full path of the folder named by PLAYER_DATA (default "playerdata"), created when
        /// needed.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PLAYER_DATA");
                string path = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "playerdata" : folder);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string loadedLevelName => Engine.SceneName;

        public static void OpenURL(string url)
        {
            Engine.Print("url: " + url);
        }

        public static void Quit()
        {
            Engine.Print("quit");
            Engine.QuitRequested = true;
        }

        public static void LoadLevel(string name)
        {
            SceneManager.LoadScene(name);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            return SceneManager.LoadSceneAsync(name);
        }
    }

    /// <summary>
    /// Every call prints "log: MESSAGE".
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Print("log: " + message);
        }
    }
}
