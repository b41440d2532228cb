// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener), written for this project:
// state only, nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Play sets isPlaying; it stays playing.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        public float volume = 1;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }
}
