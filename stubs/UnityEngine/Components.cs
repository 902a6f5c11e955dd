// Stand-in for Unity's built-in components and services: renderers, Animator, Camera, Screen,
// audio (plays nothing), Application (quitting, the browser), ScreenCapture (a blank PNG, since the
// renderer is a stand-in too), Debug, and the scene manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityStandIn;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size;
    }

    public class Animator : Behaviour
    {
        Dictionary<string, int> ints = new Dictionary<string, int>();
        Dictionary<string, string> clipEnds = new Dictionary<string, string>();
        internal string clipEnd;
        internal int playFrame;

        /// <summary>
        /// Does nothing here, unlike Unity, where it sets the named trigger parameter for the state
        /// machine.
        /// </summary>
        public void SetTrigger(string name) { }
        public void SetInteger(string name, int value) => ints[name] = value;

        public void Play(string stateName)
        {
            clipEnd = clipEnds.TryGetValue(stateName, out string message) ? message : null;
            playFrame = Engine.FrameCount;
        }

        /// <summary>Set by the scene: the message that the state's clip sends to this object when it ends.</summary>
        public void SetClipEnd(string stateName, string message) => clipEnds[stateName] = message;

        internal override void AfterCopy()
        {
            ints = new Dictionary<string, int>(ints);
            clipEnds = new Dictionary<string, string>(clipEnds);
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Treats the camera as orthographic and unrotated, unlike Unity, which also applies
            // the camera's rotation and a perspective projection.
            float unit = 2f * orthographicSize / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width * 0.5f) * unit, c.y + (p.y - Screen.height * 0.5f) * unit, p.z);
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 100;
        public static int height { get; internal set; } = 240;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;

        public void Play() { }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public static class Application
    {
        /// <summary>
        /// Only prints the URL, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open url: " + url);
        /// <summary>
        /// Only sets a flag for the host, unlike Unity, which closes the player itself.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size.</summary>
        public static void CaptureScreenshot(string filename)
        {
            int w = Screen.width, h = Screen.height;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < h; y++) z.Write(new byte[1 + w * 4], 0, 1 + w * 4);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            WriteInt(header, w); WriteInt(header, h);
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            File.WriteAllBytes(filename, png.ToArray());
        }

        static void WriteInt(Stream s, int v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteInt(s, data.Length);
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            WriteInt(s, (int)~crc);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        /// <summary>
        /// Does nothing here, unlike Unity, which pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    public sealed class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string name) => Engine.LoadScene(name, null);

        public static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            Engine.LoadScene(name, op);
            return op;
        }

        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
    }
}
