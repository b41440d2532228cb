using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Lays out scenes from blank placeholders, as the editor's scenes held them: every screen object
/// is an object named after the field that holds it.
/// </summary>
public static class SceneBuilder
{
    private const int MaxDepth = 4;

    /// <summary>
    /// The placeholders made for GameObject fields: the scene's panels and dialogs.
    /// </summary>
    public static readonly List<GameObject> Panels = new List<GameObject>();

    /// <summary>
    /// A new object carrying T (and a GuiEventForwarder), its null fields filled with placeholders.
    /// </summary>
    public static T Create<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        var script = go.AddComponent<T>();
        if (null == go.GetComponent<GuiEventForwarder>())
        {
            go.AddComponent<GuiEventForwarder>();
        }

        Fill(script);
        return script;
    }

    /// <summary>
    /// A child object named after a field, carrying that field's component and a GuiEventForwarder.
    /// </summary>
    public static GameObject Placeholder(string name, Type componentType, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        if (componentType == typeof(Renderer))
        {
            componentType = typeof(MeshRenderer);
        }
        else if (componentType == typeof(Collider))
        {
            componentType = typeof(BoxCollider);
        }

        if (null != componentType && componentType != typeof(Transform) && null == go.GetComponent(componentType))
        {
            go.AddComponent(componentType);
        }

        if (null == go.GetComponent<GuiEventForwarder>())
        {
            go.AddComponent<GuiEventForwarder>();
        }

        return go;
    }

    public static void Fill(Component script)
    {
        FillObject(script, script.transform, 0);
    }

    private static void FillObject(object target, Transform parent, int depth)
    {
        if (depth > MaxDepth)
        {
            return;
        }

        foreach (var field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var type = field.FieldType;
            var value = field.GetValue(target);
            if (value is UnityEngine.Object && (UnityEngine.Object)value)
            {
                continue;
            }

            if (type == typeof(GameObject))
            {
                var panel = Placeholder(field.Name, null, parent);
                Panels.Add(panel);
                field.SetValue(target, panel);
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                var go = Placeholder(field.Name, type, parent);
                var component = go.GetComponent(type);
                field.SetValue(target, component);
                FillObject(component, go.transform, depth + 1);
            }
            else if (null == value && typeof(IList).IsAssignableFrom(type) && !type.IsArray)
            {
                field.SetValue(target, Activator.CreateInstance(type));
            }
            else if (null == value && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type != typeof(string) && !type.IsArray && !typeof(Delegate).IsAssignableFrom(type))
            {
                var instance = Activator.CreateInstance(type);
                field.SetValue(target, instance);
                FillObject(instance, parent, depth + 1);
            }
        }
    }

    /// <summary>
    /// Puts the script's placeholders under their dialogs and buttons, as the editor's scene had
    /// them. Each row: an object, then the name prefixes of the placeholders that sit under it;
    /// the rows run in order, so a label goes under its button before the button moves.
    /// </summary>
    public static void Group(Transform script, string[][] groups)
    {
        var objects = new List<GameObject>(Engine.SceneObjects);
        foreach (var group in groups)
        {
            var parent = Find(group[0]).transform;
            foreach (var go in objects)
            {
                if (go.transform.parent == script && go.transform != parent && group.Skip(1).Any(prefix => go.name.StartsWith(prefix)))
                {
                    go.transform.parent = parent;
                }
            }
        }
    }

    /// <summary>
    /// The first object of the scene with that name, active or not.
    /// </summary>
    public static GameObject Find(string name)
    {
        foreach (var go in Engine.SceneObjects)
        {
            if (go.name == name)
            {
                return go;
            }
        }

        return null;
    }

    public static void Hide(params string[] names)
    {
        foreach (var name in names)
        {
            Find(name).SetActive(false);
        }
    }
}

/// <summary>
/// The first two scenes: the consent dialog and the intro that loads the garage.
/// </summary>
public static class StartScenes
{
    public static void BuildConsent()
    {
        var consent = SceneBuilder.Create<Consent>("Consent");
        consent.ReadPrivacyPolicyButton.transform.parent = consent.Dialog.transform;
        consent.AcceptButton.transform.parent = consent.Dialog.transform;
        consent.QuitButton.transform.parent = consent.Dialog.transform;
    }

    public static void BuildIntro()
    {
        SceneBuilder.Create<Intro>("Intro");
    }
}
