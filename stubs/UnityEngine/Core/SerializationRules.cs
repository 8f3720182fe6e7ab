// Stand-in for the rules of Unity's serializer, shared by Instantiate, JsonUtility and object creation:
// which fields are serialized, and filling null serialized strings, lists, arrays and [Serializable]
// classes (also inside serialized structs) the way Unity leaves them after loading.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializationRules
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_All = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_Serialized = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsStubType(Type t) => t.Assembly == typeof(Object).Assembly;

        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(GameObject) || t == typeof(Transform);

        internal static FieldInfo[] AllFields(Type type)
        {
            lock (s_All)
            {
                if (!s_All.TryGetValue(type, out FieldInfo[] fields))
                {
                    var list = new List<FieldInfo>();
                    for (Type t = type; t != null && !IsEngineBase(t) && !(t.Namespace ?? "").StartsWith("System"); t = t.BaseType)
                    {
                        list.AddRange(Array.FindAll(t.GetFields(Declared), f => !f.IsLiteral));
                    }
                    s_All[type] = fields = list.ToArray();
                }
                return fields;
            }
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Serialized)
            {
                if (!s_Serialized.TryGetValue(type, out FieldInfo[] fields))
                {
                    s_Serialized[type] = fields = Array.FindAll(AllFields(type), IsSerialized);
                }
                return fields;
            }
        }

        internal static bool IsSerialized(FieldInfo f) => !f.IsInitOnly && !f.IsNotSerialized
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);

        internal static bool IsUnityObject(Type t) => typeof(Object).IsAssignableFrom(t);

        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || IsUnityObject(t))
            {
                return true;
            }
            Type e = ElementType(t);
            if (e != null)
            {
                return (!t.IsArray || t.GetArrayRank() == 1) && ElementType(e) == null && IsSerializableType(e);
            }
            if (t.IsValueType)
            {
                return t.IsSerializable || IsStubType(t);
            }
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static object NewInstance(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        internal static object EmptyValue(Type t) => t == typeof(string) || ElementType(t) != null ? NewValue(t, null, null) : null;

        internal static void FillNulls(object obj) => FillNulls(obj, new HashSet<Type>(), new HashSet<object>(ReferenceEqualityComparer.Instance));

        static void FillNulls(object obj, HashSet<Type> open, HashSet<object> seen)
        {
            if (!seen.Add(obj))
            {
                return;
            }
            Type type = obj.GetType();
            open.Add(type);
            foreach (FieldInfo f in SerializedFields(type))
            {
                Type ft = f.FieldType;
                if (IsUnityObject(ft) || ft.IsPrimitive || ft.IsEnum)
                {
                    continue;
                }
                object value = f.GetValue(obj);
                if (value == null)
                {
                    value = NewValue(ft, open, seen);
                    if (value != null)
                    {
                        f.SetValue(obj, value);
                    }
                }
                else if (value is System.Collections.IList list && !IsUnityObject(ElementType(ft)))
                {
                    foreach (object item in list)
                    {
                        if (item != null && !(item is string) && !item.GetType().IsValueType)
                        {
                            FillNulls(item, open, seen);
                        }
                    }
                }
                else if (!(value is string) && !ft.IsValueType)
                {
                    FillNulls(value, open, seen);
                }
                else if (ft.IsValueType && !open.Contains(ft) && !IsStubType(ft))
                {
                    FillNulls(value, open, seen);
                    f.SetValue(obj, value);
                }
            }
            open.Remove(type);
        }

        static object NewValue(Type t, HashSet<Type> open, HashSet<object> seen)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (ElementType(t) != null)
            {
                return Activator.CreateInstance(t);
            }
            // A field whose type is already being filled further up stays null here, so a
            // recursive serialized class is never nested; Unity instead builds nested instances
            // down to its serialization depth limit of ten.
            if (t.IsAbstract || t.IsInterface || open.Contains(t))
            {
                return null;
            }
            try
            {
                object value = NewInstance(t);
                FillNulls(value, open, seen);
                return value;
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }
    }
}
