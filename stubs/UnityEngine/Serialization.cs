// Stand-in for Unity's serialization rules (engine, not rebuilt): which fields Unity keeps (public or
// [SerializeField], not [NonSerialized], of a type Unity can store), the defaults it gives them (empty
// strings, arrays, lists and [Serializable] objects instead of null), and Object.Instantiate's deep copy.
// Types of the stand-in assembly (engine and SDK components) keep all their fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050 // the [Serializable]/[NonSerialized] flags are what Unity reads

namespace UnityEngine
{
    internal static class Serialized
    {
        static readonly Assembly s_stubs = typeof(Object).Assembly;
        static readonly Dictionary<(Type, bool), FieldInfo[]> s_fields = new Dictionary<(Type, bool), FieldInfo[]>();

        internal static bool IsStub(Type t) => t.Assembly == s_stubs;

        // the fields Unity would store; with `engineState`, stand-in types give all their fields
        internal static FieldInfo[] Fields(Type type, bool engineState)
        {
            if (s_fields.TryGetValue((type, engineState), out var found)) return found;
            var list = new List<FieldInfo>();
            for (var k = type; k != null && k != typeof(object) && k != typeof(Object); k = k.BaseType)
            {
                int at = 0;   // base class fields come first, as Unity orders them
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized) continue;
                    if ((engineState && IsStub(k)) || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && IsStorable(f.FieldType)))
                        list.Insert(at++, f);
                }
            }
            return s_fields[(type, engineState)] = list.ToArray();
        }

        internal static bool IsStorable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsStorableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsStorableElement(t.GetGenericArguments()[0]);
            return IsStorableElement(t);
        }

        static bool IsStorableElement(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (IsStub(t) && t.IsValueType) || IsSerializableClass(t);

        internal static bool IsSerializableClass(Type t) =>
            !t.IsAbstract && !t.IsInterface && !t.IsArray && !t.IsPrimitive && t.Assembly != typeof(object).Assembly
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t)
            && (t.Attributes & TypeAttributes.Serializable) != 0 && !t.ContainsGenericParameters;

        internal static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        // a new object of a type that may only have constructors with parameters (e.g. Material(Shader))
        internal static object Make(Type t)
        {
            var ctors = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Array.Sort(ctors, (a, b) => a.GetParameters().Length.CompareTo(b.GetParameters().Length));
            foreach (var c in ctors)
            {
                var ps = c.GetParameters();
                var args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
                try { return c.Invoke(args); }
                catch (TargetInvocationException) { }
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // gives a freshly made script the non-null defaults Unity's serialization would
        internal static void FillDefaults(object obj, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType(), false))
            {
                if (IsStub(f.DeclaringType) || f.GetValue(obj) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (IsSerializableClass(t) && !t.IsValueType && t != obj.GetType())
                {
                    var v = New(t);
                    FillDefaults(v, depth + 1);
                    f.SetValue(obj, v);
                }
            }
        }
    }

    internal static class Cloner
    {
        // beforeAwake (for other stand-ins, e.g. Photon) runs on the finished copy before its Awake
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation,
            Action<GameObject> beforeAwake = null)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Serialized.New(original.GetType());
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) Engine.ScriptableCreated(so);
                return copy;
            }

            var root = CloneTree(src, map, null);
            root.name = src.name + "(Clone)";
            var pairs = new List<KeyValuePair<object, object>>(map);
            foreach (var pair in pairs)
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            Transform rt = root.transform, st = src.transform;
            rt.m_LocalPosition = st.position;
            rt.m_LocalRotation = st.rotation;
            if (parent != null) rt.SetParent(parent, worldPositionStays);
            if (position.HasValue) rt.position = position.Value;
            if (rotation.HasValue) rt.rotation = rotation.Value;
            beforeAwake?.Invoke(root);
            // the copy is built inactive so no message runs before all its fields are set
            root.m_activeSelf = src.m_activeSelf;
            Engine.LiveChanged(root, false);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, Transform parent)
        {
            var go = new GameObject(src.name) { m_activeSelf = parent != null && src.m_activeSelf, layer = src.layer, tag = src.tag };
            map[src] = go;
            if (src.transform is RectTransform) Transform.MakeRect(go);
            map[src.transform] = go.transform;
            if (parent != null)
            {
                go.transform.m_parent = parent;
                parent.m_children.Add(go.transform);
            }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_go = go;
                go.m_components.Add(copy);
                map[c] = copy;
                Engine.ComponentAdded(copy);
            }
            foreach (var child in src.transform.m_children) CloneTree(child.m_go, map, go.transform);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Serialized.Fields(from.GetType(), true))
                f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
        }

        // a copy of a field's value; references into the copied hierarchy point to the copy
        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null field value stays null in the copy, unlike Unity, whose serializer gives a
            // script's null string, array, list or [Serializable] class field a new empty value
            // when it copies the object.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (var part in d.GetInvocationList())
                    result = Delegate.Combine(result, part.Target != null && map.TryGetValue(part.Target, out var target)
                        ? Delegate.CreateDelegate(part.GetType(), target, part.Method) : part);
                return result;
            }
            if (t.IsValueType)
            {
                if (Serialized.IsStub(t)) return v;
                object box = v;
                CopyFields(v, box, map);
                return box;
            }
            // Two fields that refer to one plain object end up sharing one copy here, unlike
            // Unity, whose serializer (without [SerializeReference]) gives each such field its own
            // separate copy.
            if (map.TryGetValue(v, out var done)) return done;
            if (depth > 10) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in list) nl.Add(CloneValue(e, map, depth + 1));
                return nl;
            }
            if (v is IDictionary dict && t.IsGenericType)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CloneValue(e.Key, map, depth + 1)] = CloneValue(e.Value, map, depth + 1);
                return nd;
            }
            if (!Serialized.IsSerializableClass(t)) return v;
            var copy = Serialized.New(t);
            map[v] = copy;
            foreach (var f in Serialized.Fields(t, true)) f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1));
            return copy;
        }
    }
}
