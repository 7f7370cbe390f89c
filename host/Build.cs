/*
 * Helpers for building objects and components in code and filling their serialised fields by
 * reflection. Each helper returns what it built, so calls can nest inside other calls and field
 * values.
 */
using System;
using System.Reflection;
using UnityEngine;

// What the Unity editor's scene and prefab files hold: objects, components and their serialised fields.
public static class Build
{
    // Sets a script's serialised field, public or private, declared in its class or a base class.
    public static T Set<T>(this T target, string field, object value)
    {
        // Walks from the runtime type up through its base types. DeclaredOnly checks each level
        // only for its own fields, and the first match wins, so a derived field hides a base field
        // of the same name.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
            {
                f.SetValue(target, value);
                return target;
            }
        }
        // Reaching here means no class in the chain declares that name. A misspelt field fails at
        // once instead of silently staying at its default.
        throw new ArgumentException("No field " + field + " in " + target.GetType().Name);
    }

    /// <summary>
    /// After the first argument, the arguments alternate between a string field name and its value.
    /// For example, ("level", 1, "score", 5) sets level and then score.
    /// </summary>
    public static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T component = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            component.Set((string)fields[i], fields[i + 1]);
        }
        return component;
    }

    public static GameObject Obj(string name, Transform parent = null, Vector3 position = default)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    public static MeshRenderer Mesh(GameObject go, Vector3 size, params Color[] colours)
    {
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        Engine.Size(renderer, size);
        if (colours.Length > 0)
        {
            // Makes one Standard-shader material per colour, in the order given. With no colours,
            // the renderer keeps the materials it already has.
            renderer.materials = Array.ConvertAll(colours, c => new Material(Shader.Find("Standard")) { color = c });
        }
        return renderer;
    }

    public static Collider Box(GameObject go, Vector3 size, bool trigger = false)
    {
        Collider collider = go.AddComponent<Collider>();
        Engine.Size(collider, size);
        collider.isTrigger = trigger;
        return collider;
    }

    /// <summary>
    /// Takes the top, middle and low bytes as red, green and blue. For example, 0xFF8000 gives
    /// (255, 128, 0) / 255 = (1, 0.502, 0), and alpha is 1.
    /// </summary>
    public static Color Rgb(int hex) => new Color((hex >> 16 & 255) / 255f, (hex >> 8 & 255) / 255f, (hex & 255) / 255f);
}
