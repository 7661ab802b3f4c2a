// Stand-in for Unity's serialization: objects built from the node format (prefabs and the host's scene),
// and Instantiate's deep clone, whose references into the original hierarchy point at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    static class NodeLoader
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static GameObject Build(string json, bool asset)
        {
            List<(Component, JObject)> pending = new List<(Component, JObject)>();
            GameObject root = Create((JObject)JToken.Parse(json), null, pending);
            root.isAsset = asset;
            foreach ((Component c, JObject fields) in pending)
            {
                foreach (JProperty p in fields.Properties())
                {
                    SetMember(c, p.Name, p.Value, root);
                }
            }
            return root;
        }

        static GameObject Create(JObject node, Transform parent, List<(Component, JObject)> pending)
        {
            GameObject go = new GameObject((string)node["name"]);
            go.isAsset = true;
            go.SetActive((bool?)node["active"] ?? true);
            go.isAsset = false;
            go.tag = (string)node["tag"] ?? "Untagged";
            RectTransform rt = (RectTransform)go.transform;
            rt.localPosition = node["pos"] == null ? Vector3.zero : (Vector2)Convert(node["pos"], typeof(Vector2), null);
            rt.sizeDelta = node["size"] == null ? Vector2.zero : (Vector2)Convert(node["size"], typeof(Vector2), null);
            rt.localScale = node["scale"] == null ? Vector3.one : new Vector3((float)node["scale"][0], (float)node["scale"][1], 1);
            rt.localRotation = Quaternion.Euler(0, 0, (float?)node["angle"] ?? 0);
            rt.parentTransform = parent;
            parent?.children.Add(rt);
            if (node["components"] is JObject components)
            {
                foreach (JProperty p in components.Properties())
                {
                    Component c = go.Attach((Component)Activator.CreateInstance(FindType(p.Name)));
                    pending.Add((c, (JObject)p.Value));
                }
            }
            if (node["children"] is JArray children)
            {
                foreach (JToken child in children)
                {
                    Create((JObject)child, rt, pending);
                }
            }
            return go;
        }

        static Type FindType(string name)
        {
            if (!types.TryGetValue(name, out Type found))
            {
                try
                {
                    Assembly.Load("Assembly-CSharp");
                }
                catch (FileNotFoundException)
                {
                }
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found ??= Array.Find(asm.GetTypes(), t => t.Name == name && typeof(Component).IsAssignableFrom(t));
                }
                types[name] = found ?? throw new InvalidDataException("no component type " + name);
            }
            return found;
        }

        static void SetMember(object target, string name, JToken value, GameObject root)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(name, all);
                if (f != null)
                {
                    f.SetValue(target, Convert(value, f.FieldType, root));
                    return;
                }
                PropertyInfo p = t.GetProperty(name, all);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, Convert(value, p.PropertyType, root));
                    return;
                }
            }
            // An unknown member throws here, while Unity drops serialized data for fields the
            // class no longer has.
            throw new InvalidDataException("no field " + name + " on " + target.GetType().Name);
        }

        static GameObject Resolve(string path, GameObject root)
        {
            Transform t = path == "" ? root.transform : root.transform.Find(path);
            return t != null ? t.gameObject : throw new InvalidDataException("no object at " + path);
        }

        static object Convert(JToken v, Type t, GameObject root)
        {
            if (v.Type == JTokenType.Null)
            {
                return null;
            }
            if (t == typeof(GameObject))
            {
                return Resolve((string)v, root);
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                return Resolve((string)v, root).GetComponent(t) ?? throw new InvalidDataException("no " + t.Name + " at " + v);
            }
            if (t == typeof(Vector2))
            {
                return new Vector2((float)v[0], (float)v[1]);
            }
            if (t == typeof(Vector3))
            {
                return new Vector3((float)v[0], (float)v[1], ((JArray)v).Count > 2 ? (float)v[2] : 0);
            }
            if (t == typeof(Color))
            {
                return new Color((float)v[0], (float)v[1], (float)v[2], ((JArray)v).Count > 3 ? (float)v[3] : 1);
            }
            if (typeof(Events.UnityEvent).IsAssignableFrom(t))
            {
                Events.UnityEvent e = (Events.UnityEvent)Activator.CreateInstance(t);
                foreach (JToken call in v)
                {
                    e.persistentCalls.Add(new Events.PersistentCall { target = Resolve((string)call[0], root), method = (string)call[1], argument = ((JArray)call).Count > 2 ? (string)call[2] : null });
                }
                return e;
            }
            if (t.IsArray && v is JArray arr)
            {
                Array a = Array.CreateInstance(t.GetElementType(), arr.Count);
                for (int i = 0; i < arr.Count; i++)
                {
                    a.SetValue(Convert(arr[i], t.GetElementType(), root), i);
                }
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && v is JArray items)
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (JToken item in items)
                {
                    list.Add(Convert(item, t.GetGenericArguments()[0], root));
                }
                return list;
            }
            if (v is JObject obj && t.IsClass)
            {
                object o = Activator.CreateInstance(t);
                foreach (JProperty p in obj.Properties())
                {
                    SetMember(o, p.Name, p.Value, root);
                }
                return o;
            }
            return v.ToObject(t);
        }
    }

    static class Cloner
    {
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject clone = Copy(source, map, pairs);
            foreach ((Component from, Component to) in pairs)
            {
                for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    CopyFields(from, to, t, map, t.Assembly == typeof(World).Assembly);
                }
                if (from is Behaviour b)
                {
                    ((Behaviour)to).enabled = b.enabled;
                }
            }
            clone.transform.parentTransform = parent;
            parent?.children.Add(clone.transform);
            if (clone.activeInHierarchy)
            {
                World.Awaken(clone);
            }
            return clone;
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            // Each copy keeps the source's name, while Unity adds "(Clone)" to the name of the
            // instantiated root.
            GameObject go = new GameObject(source.name) { tag = source.tag };
            go.isAsset = true;
            go.SetActive(source.activeSelf);
            go.isAsset = false;
            map[source] = go;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)go.transform;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.localRotation = from.localRotation;
            to.sizeDelta = from.sizeDelta;
            map[from] = to;
            foreach (Component c in source.components)
            {
                if (c != from)
                {
                    Component copy = go.Attach((Component)Activator.CreateInstance(c.GetType()));
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = Copy(child.gameObject, map, pairs);
                childCopy.transform.parentTransform = to;
                to.children.Add(childCopy.transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Type t, Dictionary<Object, Object> map, bool allFields)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField)) || allFields) && !f.IsNotSerialized && !f.IsInitOnly;
                if (serialized && Serializable(f.FieldType))
                {
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool Serializable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            Type element = t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
            if (element != null)
            {
                return (!t.IsArray || t.GetArrayRank() == 1) && !element.IsArray && !IsList(element) && Serializable(element);
            }
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null field stays null in the copy. Unity's serializer keeps no null for fields
                // of a serializable class type and gives them a new instance instead.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                case ValueType _:
                    return v;
                case Array a:
                    Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        copy.SetValue(CopyValue(a.GetValue(i), map), i);
                    }
                    return copy;
                case IList list:
                    IList newList = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map));
                    }
                    return newList;
                default:
                    object o2 = Activator.CreateInstance(v.GetType());
                    for (Type t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
                    {
                        CopyFields(v, o2, t, map, false);
                    }
                    return o2;
            }
        }
    }
}
