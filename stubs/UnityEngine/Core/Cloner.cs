// Stand-in for Unity's Instantiate: copies a GameObject hierarchy (or a lone asset) field by field, deep
// for lists, arrays and [Serializable] values, remapping every reference into the original hierarchy to
// its copy. Game types copy their serialized fields (as Unity does); stand-in types copy all fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = (Object)SerializationRules.NewInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, false);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            EngineLoop.BeginDefer();
            try
            {
                GameObject root = CloneTree(src, map);
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        (c as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                        CopyFields(c, pair.Value, map, false);
                        (pair.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                    }
                }
                root.name = src.name + "(Clone)";
                Transform rt = root.transform, st = src.transform;
                if (position.HasValue)
                {
                    rt.SetParent(parent, false);
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (parent != null && !worldStays)
                {
                    rt.SetParent(parent, false);
                }
                else
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                    rt.SetParent(parent, true);
                }
            }
            finally
            {
                EngineLoop.EndDefer();
            }
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
            go.m_Active = src.m_Active;
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (st is RectTransform srt)
            {
                ((RectTransform)t).CopyRect(srt);
            }
            foreach (Component c in src.m_Components)
            {
                if (!(c is Transform))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    if (c is Behaviour b)
                    {
                        ((Behaviour)copy).SetEnabledSilently(b.enabled);
                    }
                    map[c] = copy;
                    go.Attach(copy);
                }
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = t;
                t.m_Children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool all)
        {
            foreach (FieldInfo f in SerializationRules.AllFields(src.GetType()))
            {
                if (all || SerializationRules.IsStubType(f.DeclaringType) || SerializationRules.IsSerialized(f))
                {
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null value stays null in the copy, whereas Unity's serializer fills a null list,
            // array or [Serializable] class field with a new empty one.
            if (v == null || v is string || v is Delegate)
            {
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out object m) ? m : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum)
            {
                return v;
            }
            // Reusing already-copied values means two fields sharing one [Serializable] object
            // share one copy here, while Unity's serializer (without SerializeReference) gives
            // each field its own copy.
            if (map.TryGetValue(v, out object done))
            {
                return done;
            }
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(CopyValue(a.GetValue(i), map), i);
                }
                return copy;
            }
            if (v is IList list && SerializationRules.ElementType(t) != null)
            {
                var copy = (IList)Activator.CreateInstance(t, list.Count);
                map[v] = copy;
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (!SerializationRules.IsSerializableType(t) && !(SerializationRules.IsStubType(t) && (t.Namespace ?? "").StartsWith("UnityEngine")))
            {
                return v;
            }
            object clone = SerializationRules.NewInstance(t);
            if (!t.IsValueType)
            {
                map[v] = clone;
            }
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            CopyFields(v, clone, map, SerializationRules.IsStubType(t));
            (clone as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return clone;
        }
    }
}
