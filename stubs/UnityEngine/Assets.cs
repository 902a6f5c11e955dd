// Stand-in for Unity's assets and saved data: PlayerPrefs (a JSON file), JsonUtility (through
// System.Text.Json), Resources (PNG sheets cut into sprites, folders of audio clips), Sprite,
// Texture, AudioClip, Font and Material.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store = new Store();
        static string path;

        /// <summary>
        /// Unity's PlayerPrefs has no Load. Here the store comes from a JSON file, and until Load
        /// sets a path, Save writes nothing, whereas Unity keeps prefs in its own storage.
        /// </summary>
        internal static void Load(string file)
        {
            path = file;
            store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
        }

        public static int GetInt(string key, int defaultValue = 0) => store.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) { store.ints[key] = value; store.strings.Remove(key); }

        public static string GetString(string key, string defaultValue = "") => store.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) { store.strings[key] = value; store.ints.Remove(key); }

        public static void Save()
        {
            if (path != null) File.WriteAllText(path, JsonSerializer.Serialize(store));
        }
    }

    public static class JsonUtility
    {
        // Public fields only, as Unity's serializer takes them.
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers = { info =>
                {
                    for (int i = info.Properties.Count - 1; i >= 0; i--)
                        if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
                } }
            }
        };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Material : Object
    {
        public Texture mainTexture = new Texture();
    }

    public class Font : Object
    {
        public Material material = new Material();
    }

    /// <summary>
    /// This Sprite carries only a name, with no texture, rect or pixels, unlike Unity's Sprite.
    /// </summary>
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public static class Resources
    {
        static readonly Dictionary<string, Object[]> loaded = new Dictionary<string, Object[]>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Sprites: the sheet Resources/path.png cut into 16-pixel cells (8 where the name ends in
        /// -8x8), row by row from the top left. Audio clips: every file of the folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            if (!loaded.TryGetValue(key, out var assets))
            {
                // Only Sprite and AudioClip load here, and any other type throws
                // NotSupportedException, whereas Unity's Resources.LoadAll accepts every asset
                // type.
                if (typeof(T) == typeof(Sprite)) assets = CutSheet(path);
                else if (typeof(T) == typeof(AudioClip)) assets = LoadClips(path);
                else throw new NotSupportedException("Resources.LoadAll<" + typeof(T).Name + ">");
                loaded[key] = assets;
            }
            return assets.Cast<T>().ToArray();
        }

        static Object[] CutSheet(string path)
        {
            string file = Path.Combine(Root, path + ".png");
            if (!File.Exists(file)) return new Object[0];
            byte[] png = File.ReadAllBytes(file);
            // The IHDR chunk holds the width and height, big-endian, at bytes 16 and 20.
            int width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
            int height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
            string sheet = Path.GetFileName(path);
            int cell = sheet.EndsWith("-8x8") ? 8 : 16;
            var sprites = new List<Object>();
            for (int y = 0; y + cell <= height; y += cell)
                for (int x = 0; x + cell <= width; x += cell)
                    sprites.Add(new Sprite { name = sheet + "_" + sprites.Count });
            return sprites.ToArray();
        }

        static Object[] LoadClips(string path)
        {
            string folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder)) return new Object[0];
            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => (Object)new AudioClip { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
        }
    }
}
