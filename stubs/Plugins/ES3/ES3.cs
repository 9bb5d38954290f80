// Stand-in for the Easy Save (ES3) plug-in, written from the project's callers in src/
// (LoadSaveController, ModelController), not from the plug-in's source. It really saves and loads
// what the code stores - GameObject hierarchies with their components and references, components
// alone, vectors, materials with their textures, meshes, images - in files under
// Application.persistentDataPath, through the engine stand-in's JSON format (UnityEngine.Serialization).
//
// File format: one JSON object, key -> { "type": type name, "value": JSON }.
//   GameObject : the hierarchy as Serialization.WriteHierarchy writes it (references inside it by
//                child-index path, scene objects outside it by scene path, assets by Resources path,
//                materials / meshes / textures inline).
//   Component  : its serialized fields (Serialization.WriteFields) plus "$name", its object's name;
//                engine objects it references (its own object included) are kept by scene path.
//   other      : Serialization.WriteValue (vectors as arrays, Material[] inline with PNG textures,
//                Mesh inline, lists, [Serializable] classes, dictionaries).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>Where a save goes: straight to the file, or into an in-memory copy stored with StoreCachedFile.</summary>
public class ES3Settings
{
    internal readonly ES3.Location location;

    /// <summary>The file, relative to Application.persistentDataPath unless absolute.</summary>
    public string path;

    /// <summary>
    /// Recorded only: references are always kept (inside a saved hierarchy by path into the loaded
    /// copy, to scene objects by scene path, to assets by Resources path), which is what ByRef asks.
    /// </summary>
    public ES3.ReferenceMode memberReferenceMode = ES3.ReferenceMode.ByRef;

    public ES3Settings(ES3.Location location) { this.location = location; }
}

public static class ES3
{
    public enum Location { File, Cache }

    public enum ReferenceMode { ByRef }

    /// <summary>Cached files by full path: key -> { "type", "value" }.</summary>
    static readonly Dictionary<string, JObject> s_Cache = new Dictionary<string, JObject>();

    // ------------------------------------------------------------------ keys

    /// <summary>
    /// Writes the value under the key: into the cached copy of the file (Location.Cache; a file not
    /// cached yet starts empty and is written by StoreCachedFile) or into the file itself.
    /// </summary>
    public static void Save<T>(string key, T value, ES3Settings settings)
    {
        if (key == null) throw new ArgumentNullException(nameof(key));
        var entry = new JObject
        {
            ["type"] = TypeName(value != null ? value.GetType() : typeof(T)),
            ["value"] = Write(value)
        };
        if (Settings(settings).location == Location.Cache)
        {
            var full = FullPath(settings.path);
            if (!s_Cache.TryGetValue(full, out var cached)) s_Cache[full] = cached = new JObject();
            cached[key] = entry;
        }
        else
        {
            var file = ReadFile(FullPath(settings.path));
            file[key] = entry;
            WriteFile(FullPath(settings.path), file);
        }
    }

    /// <summary>
    /// The value under the key; KeyNotFoundException when it is absent. A GameObject is built into
    /// the running scene (Awake, OnEnable and Start as for a new object). A Component comes back on a
    /// new carrier object named as its saved object, detached like a loaded asset (not in the scene,
    /// no messages), holding the saved fields; the caller copies from it and may Destroy it.
    /// </summary>
    public static T Load<T>(string key, ES3Settings settings)
    {
        var entry = Entry(key, settings) ?? throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + settings.path + "\".");
        var stored = Serialization.FindType((string)entry["type"]);
        var type = stored != null && typeof(T).IsAssignableFrom(stored) ? stored : typeof(T);
        return (T)Read(entry["value"], type);
    }

    /// <summary>The value under the key, or defaultValue when the key is absent.</summary>
    public static T Load<T>(string key, T defaultValue, ES3Settings settings) =>
        KeyExists(key, settings) ? Load<T>(key, settings) : defaultValue;

    public static bool KeyExists(string key, ES3Settings settings) => Entry(key, settings) != null;

    // ------------------------------------------------------------------ files

    /// <summary>Reads the file at settings.path into the cache (a missing file gives an empty cache).</summary>
    public static void CacheFile(ES3Settings settings)
    {
        var full = FullPath(Settings(settings).path);
        s_Cache[full] = ReadFile(full);
    }

    /// <summary>Writes the cached file to disk (replacing the file) and drops it from memory, so the next save to this path starts a new file.</summary>
    public static void StoreCachedFile(string path)
    {
        var full = FullPath(path);
        if (!s_Cache.TryGetValue(full, out var cached))
            throw new InvalidOperationException("No cached file for \"" + path + "\": nothing was saved to it with Location.Cache.");
        WriteFile(full, cached);
        s_Cache.Remove(full);
    }

    /// <summary>The names (not paths) of the files in Application.persistentDataPath, sorted.</summary>
    public static string[] GetFiles()
    {
        var dir = Application.persistentDataPath;
        if (!Directory.Exists(dir)) return new string[0];
        return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }

    /// <summary>Deletes the file (and its cached copy); a missing file is no error.</summary>
    public static void DeleteFile(string path)
    {
        var full = FullPath(path);
        s_Cache.Remove(full);
        if (File.Exists(full)) File.Delete(full);
    }

    // ------------------------------------------------------------------ images

    /// <summary>
    /// Writes the texture's pixels as an image file. The bytes are always PNG, whatever the name's
    /// extension (the callers use ".jpg"): LoadImage and Texture2D.LoadImage tell the format from
    /// the bytes, so the file still decodes.
    /// </summary>
    public static void SaveImage(Texture2D texture, string path)
    {
        if (texture == null) throw new ArgumentNullException(nameof(texture));
        var full = FullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllBytes(full, texture.EncodeToPNG());
    }

    /// <summary>The decoded image file as a texture; null when the file is missing or not an image.</summary>
    public static Texture2D LoadImage(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        var full = FullPath(path);
        if (!File.Exists(full)) return null;
        var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(full) };
        return texture.LoadImage(File.ReadAllBytes(full)) ? texture : null;
    }

    // ------------------------------------------------------------------ helpers

    static ES3Settings Settings(ES3Settings settings)
    {
        if (settings == null) throw new ArgumentNullException(nameof(settings));
        if (string.IsNullOrEmpty(settings.path)) throw new ArgumentException("ES3Settings.path is not set.");
        return settings;
    }

    static string FullPath(string path)
    {
        if (string.IsNullOrEmpty(path)) throw new ArgumentException("The file path is empty.");
        return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path));
    }

    static JObject ReadFile(string full) =>
        File.Exists(full) ? JObject.Parse(File.ReadAllText(full)) : new JObject();

    static void WriteFile(string full, JObject content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, content.ToString(Formatting.Indented));
    }

    /// <summary>The key's entry: from the cache (a file not cached yet is read into it first) or from the file.</summary>
    static JObject Entry(string key, ES3Settings settings)
    {
        var full = FullPath(Settings(settings).path);
        JObject file;
        if (settings.location == Location.Cache)
        {
            if (!s_Cache.TryGetValue(full, out file)) s_Cache[full] = file = ReadFile(full);
        }
        else file = ReadFile(full);
        return file[key] as JObject;
    }

    static string TypeName(Type t)
    {
        if (t.IsArray) return TypeName(t.GetElementType()) + "[]";
        if (!t.IsGenericType) return t.FullName ?? t.Name;
        var name = t.GetGenericTypeDefinition().FullName;
        return name.Substring(0, name.IndexOf('`')) + "<" + string.Join(",", t.GetGenericArguments().Select(TypeName)) + ">";
    }

    static JToken Write(object value)
    {
        if (value is Object uo && uo == null) return JValue.CreateNull();   // destroyed, or a component made with new
        switch (value)
        {
            case GameObject go:
                return Serialization.WriteHierarchy(go);
            case Component c:
                var fields = Serialization.WriteFields(c);
                fields.AddFirst(new JProperty("$name", c.gameObject.name));
                return fields;
            default:
                return Serialization.WriteValue(value);
        }
    }

    static object Read(JToken value, Type type)
    {
        if (value == null || value.Type == JTokenType.Null)
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type == typeof(GameObject))
            return Serialization.ReadHierarchy((JObject)value, true);
        if (typeof(Component).IsAssignableFrom(type) && value is JObject fields)
        {
            // The carrier is built like an asset (ReadHierarchy without entering the scene): the
            // component is alive and holds the fields, no message runs, and nothing is left in the
            // scene. References to scene objects are resolved by scene path while reading.
            var component = (JObject)fields.DeepClone();
            component.AddFirst(new JProperty("type", type.FullName));
            var carrier = Serialization.ReadHierarchy(new JObject
            {
                ["name"] = (string)fields["$name"] ?? type.Name,
                ["components"] = new JArray(component)
            }, false);
            return carrier.GetComponent(type);
        }
        return Serialization.ReadValue(value, type);
    }
}
