// Stand-in for Easy Save 3 (ES3, ES3Settings: keys kept in one JSON file under Application.persistentDataPath)
// and Easy Save 2's user-type API (ES2Type, ES2Writer, ES2Reader: values written to a stream in turn).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ES3Settings
{
    public string path;

    public ES3Settings(string path = "SaveFile.es3")
    {
        this.path = path;
    }

    internal string FullPath => Path.Combine(Application.persistentDataPath, path);
}

public static class ES3
{
    static JObject Read(ES3Settings settings)
    {
        return File.Exists(settings.FullPath) ? JObject.Parse(File.ReadAllText(settings.FullPath)) : new JObject();
    }

    public static void Save<T>(string key, T value, ES3Settings settings = null)
    {
        settings ??= new ES3Settings();
        JObject all = Read(settings);
        all[key] = JToken.FromObject(value);
        Directory.CreateDirectory(Path.GetDirectoryName(settings.FullPath));
        File.WriteAllText(settings.FullPath, all.ToString(Formatting.None));
    }

    public static T Load<T>(string key, ES3Settings settings = null)
    {
        JToken value = Read(settings ?? new ES3Settings())[key];
        if (value == null)
        {
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in the save file.");
        }
        return value.ToObject<T>();
    }

    public static T Load<T>(string key, T defaultValue, ES3Settings settings = null)
    {
        JToken value = Read(settings ?? new ES3Settings())[key];
        return value == null ? defaultValue : value.ToObject<T>();
    }
}

public abstract class ES2Type
{
    public readonly Type type;

    protected ES2Type(Type type)
    {
        this.type = type;
    }

    public abstract void Write(object obj, ES2Writer writer);
    public abstract object Read(ES2Reader reader);
    public virtual void Read(ES2Reader reader, object c) { }

    public static T GetOrCreate<T>() where T : Component, new()
    {
        GameObject go = new GameObject(typeof(T).Name);
        T found = go.GetComponent<T>();
        return found ? found : go.AddComponent<T>();
    }

    // A reference to a scene object is written as its instance id.
    internal class ObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => typeof(UnityEngine.Object).IsAssignableFrom(t);
        public override void WriteJson(JsonWriter w, object value, JsonSerializer s) => w.WriteValue(((UnityEngine.Object)value).GetInstanceID());
        public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s) => r.Value == null ? null : UnityEngine.Object.FromInstanceID(System.Convert.ToInt32(r.Value));
    }

    internal static readonly JsonSerializerSettings json = new JsonSerializerSettings { Converters = { new ObjectConverter() } };
}

public class ES2Writer
{
    readonly StreamWriter writer;

    public ES2Writer(Stream stream)
    {
        writer = new StreamWriter(stream) { AutoFlush = true };
    }

    public void Write<T>(T value)
    {
        // Each value is written as one JSON text line, while Easy Save 2 writes a binary format.
        writer.WriteLine(JsonConvert.SerializeObject(value, typeof(T), ES2Type.json));
    }
}

public class ES2Reader
{
    readonly StreamReader reader;

    public ES2Reader(Stream stream)
    {
        reader = new StreamReader(stream);
    }

    public T Read<T>() => JsonConvert.DeserializeObject<T>(reader.ReadLine(), ES2Type.json);
    public T[] ReadArray<T>() => Read<T[]>();
}
