using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the scene builders use in place of the editor: make objects, add the game's components, set
/// their serialized fields as the inspector would, and give every engine-type reference nobody sets a
/// blank placeholder object.
/// </summary>
public static class SceneKit
{
    const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly Assembly engine = typeof(GameObject).Assembly;

    /// <summary> A new object under a_parent (a root object when null). </summary>
    public static GameObject Node(string a_name, GameObject a_parent = null)
    {
        var go = new GameObject(a_name);
        if (a_parent != null) go.transform.SetParent(a_parent.transform, false);
        return go;
    }

    /// <summary> A new UI object (with a RectTransform) under a_parent. </summary>
    public static GameObject UINode(string a_name, GameObject a_parent = null)
    {
        var go = new GameObject(a_name, typeof(RectTransform));
        if (a_parent != null) go.transform.SetParent(a_parent.transform, false);
        return go;
    }

    /// <summary> A UI prefab (an asset root with a RectTransform) registered under a_name. </summary>
    public static GameObject UIPrefab(string a_name)
    {
        var prefab = UINode(a_name);
        EngineHost.RegisterPrefab(a_name, prefab);
        return prefab;
    }

    /// <summary>
    /// Adds T to a_go and gives its unset engine-type fields blank placeholders (see <see cref="Blank"/>).
    /// The engine's AddComponent has already given it the serializer's defaults (empty strings, arrays,
    /// lists, new serializable objects).
    /// </summary>
    public static T Add<T>(GameObject a_go, int a_elements = 0) where T : Component => Blank(a_go.AddComponent<T>(), a_elements);

    /// <summary> A new object named a_name (a UI one under a UI parent) under a_parent holding T, as by Add. </summary>
    public static T Make<T>(string a_name, GameObject a_parent = null, int a_elements = 0) where T : Component
    {
        bool ui = typeof(T).Namespace == "UnityEngine.UI" || (a_parent != null && a_parent.transform is RectTransform);
        return Add<T>(ui ? UINode(a_name, a_parent) : Node(a_name, a_parent), a_elements);
    }

    /// <summary> a_count new objects holding T (named a_name and their index) under a_parent, as by Make. </summary>
    public static T[] Many<T>(GameObject a_parent, string a_name, int a_count) where T : Component
    {
        var all = new T[a_count];
        for (int i = 0; i < a_count; i++) all[i] = Make<T>(a_name + i, a_parent);
        return all;
    }

    /// <summary> A scroll list, vertical unless a_horizontal, with its viewport and content. </summary>
    public static ScrollRect List(GameObject a_parent, string a_name, bool a_horizontal = false)
    {
        var list = Make<ScrollRect>(a_name, a_parent);
        list.horizontal = a_horizontal;
        list.vertical = !a_horizontal;
        list.viewport = (RectTransform)UINode("Viewport", list.gameObject).transform;
        list.content = (RectTransform)UINode("Content", list.viewport.gameObject).transform;
        return list;
    }

    /// <summary> A button wired as the inspector would. </summary>
    public static Button Button(GameObject a_parent, string a_name, UnityEngine.Events.UnityAction a_onClick = null)
    {
        var button = Make<Button>(a_name, a_parent);
        if (a_onClick != null) button.onClick.AddListener(a_onClick);
        return button;
    }

    /// <summary> Sets a serialized field (public or private) as the inspector would; returns the target. </summary>
    public static T Set<T>(T a_target, string a_field, object a_value)
    {
        Field(a_target.GetType(), a_field).SetValue(a_target, a_value);
        return a_target;
    }

    /// <summary> Reads a field (public or private). </summary>
    public static object Get(object a_target, string a_field) => Field(a_target.GetType(), a_field).GetValue(a_target);

    static FieldInfo Field(Type a_type, string a_name)
    {
        for (var t = a_type; t != null; t = t.BaseType)
        {
            var f = t.GetField(a_name, Instance | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(a_type.Name, a_name);
    }

    /// <summary>
    /// Gives each null serialized field of an engine type a blank placeholder: a child object holding that
    /// component (or the object itself), or a blank asset; with a_elements, each empty array of an engine
    /// object type first gets that many such elements, as the inspector's lists held. Fields of the
    /// game's own types stay as they are: the builder sets those a job needs.
    /// </summary>
    public static T Blank<T>(T a_component, int a_elements = 0) where T : Component => Blank(a_component, a_component.gameObject, a_elements);

    /// <summary> Blank placeholders under a_owner for a plain serialized object (a row of an inspector list). </summary>
    public static T Fill<T>(T a_row, GameObject a_owner) where T : class => Blank(a_row, a_owner, 0);

    static T Blank<T>(T a_target, GameObject a_owner, int a_elements)
    {
        var fields = new List<FieldInfo>();
        for (var t = a_target.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
        {
            foreach (var f in t.GetFields(Instance | BindingFlags.DeclaredOnly))
            {
                if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) fields.Add(f);
            }
        }
        foreach (var f in fields)
        {
            var element = f.FieldType.GetElementType();
            if (a_elements == 0 || !f.FieldType.IsArray || element.Assembly != engine || !typeof(UnityEngine.Object).IsAssignableFrom(element)
                || element.IsAbstract || ((Array)f.GetValue(a_target))?.Length > 0) continue;
            var array = Array.CreateInstance(element, a_elements);
            for (int i = 0; i < a_elements; i++) array.SetValue(Placeholder(element, f.Name + i, a_owner), i);
            f.SetValue(a_target, array);
        }
        foreach (var f in fields)
        {
            if (f.FieldType.Assembly != engine || f.GetValue(a_target) as UnityEngine.Object != null) continue;
            object blank = Placeholder(f.FieldType, f.Name, a_owner);
            if (blank != null) f.SetValue(a_target, blank);
        }
        return a_target;
    }

    static object Placeholder(Type a_type, string a_name, GameObject a_owner)
    {
        if (a_type == typeof(GameObject)) return Child(a_name, a_owner);
        if (a_type == typeof(Transform) || a_type == typeof(RectTransform)) return Child(a_name, a_owner).transform;
        if (typeof(Component).IsAssignableFrom(a_type))
            return a_type.IsAbstract ? null : Child(a_name, a_owner).AddComponent(a_type);
        if (!typeof(UnityEngine.Object).IsAssignableFrom(a_type) || a_type.IsAbstract) return null;
        var asset = Resources.Load(a_name, a_type) ?? (UnityEngine.Object)Activator.CreateInstance(a_type, true);
        asset.name = a_name;
        return asset;
    }

    static GameObject Child(string a_name, GameObject a_owner) =>
        a_owner.transform is RectTransform ? UINode(a_name, a_owner) : Node(a_name, a_owner);

    /// <summary> Every component of type T under a_root, active or not. </summary>
    public static List<T> All<T>(GameObject a_root) where T : Component => new List<T>(a_root.GetComponentsInChildren<T>(true));
}
