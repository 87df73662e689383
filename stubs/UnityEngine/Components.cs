// Stand-in for the Unity engine (not Unity's code): camera, sky, particles, sound and animation.
// Nothing is drawn or heard; sounds are written to the console.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Component
    {
        public float fieldOfView = 60f;
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material(string name) { this.name = name; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { return floats.GetValueOrDefault(property); }
    }

    public static class RenderSettings
    {
        public static Material skybox;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying = true;
        public void Stop() { isPlaying = false; }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public class AudioSource : Component
    {
        public float pitch = 1f;

        /// <summary>
        /// Writes the clip's name, the pitch and the listener's volume
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("Sound: " + clip?.name + " (pitch " + pitch.ToString("0.00") + ", volume " + AudioListener.volume + ")");
        }
    }

    public class Animation : Component
    {
        public bool isPlaying;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }
}
