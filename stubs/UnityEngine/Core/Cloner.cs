// Stand-in for what Unity's serialization does to fields on AddComponent and Instantiate, written from this project's calls; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly StubAssembly = typeof(Object).Assembly;

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields)) yield return f;
        }
        static bool CoreBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        // Fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized]. Stand-in components keep native state, so all their fields count.
        static bool Serialized(FieldInfo f, bool native) =>
            !f.IsInitOnly && !f.IsNotSerialized && !CoreBase(f.DeclaringType) && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
            (native || f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        static bool SerializableClass(Type t) =>
            t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) &&
            t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        static bool ListType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>Creates the null serialized fields of serializable classes, arrays and lists, as Unity's loading does.</summary>
        public static void FillSerializable(object o, int depth = 0)
        {
            // Recursion stops past depth 6, so the fields of serializable classes nested more than
            // six levels below the object are left null. Unity's serializer goes down to a depth
            // of 10.
            if (depth > 6) return;
            foreach (var f in AllFields(o.GetType()))
            {
                if (!Serialized(f, false) || f.GetValue(o) != null) continue;
                var t = f.FieldType;
                object v = null;
                if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (ListType(t)) v = Activator.CreateInstance(t);
                else if (SerializableClass(t)) { v = Activator.CreateInstance(t, true); FillSerializable(v, depth + 1); }
                if (v != null) f.SetValue(o, v);
            }
        }

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? place)
        {
            if (original is GameObject || original is Component)
            {
                var srcGo = original is GameObject g ? g : ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                var made = new List<GameObject>();
                var copy = CloneTree(srcGo, map, made);
                copy.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToList()) if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
                var tr = copy.transform;
                if (place.HasValue) { tr.SetParent(parent, false); tr.position = place.Value.pos; tr.rotation = place.Value.rot; }
                else if (parent != null)
                {
                    if (worldPositionStays) { var wp = srcGo.transform.position; var wr = srcGo.transform.rotation; tr.SetParent(parent, false); tr.position = wp; tr.rotation = wr; }
                    else tr.SetParent(parent, false);
                }
                Engine.ActivateNew(made);
                return original is GameObject ? copy : map[original];
            }
            var o = original.MemberwiseCopy();
            o.ResetIdentity();
            o.name = original.name + "(Clone)";
            CopyFields(original, o, new Dictionary<Object, Object>());
            return o;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> made)
        {
            var dst = Engine.CreateInactiveCopy(src);
            made.Add(dst);
            map[src] = dst;
            var st = src.transform; var dt = dst.transform;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            if (st is RectTransform sr && dt is RectTransform dr) { dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta; }
            map[st] = dt;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledSilently(b.enabled);
                dst.Attach(nc);
                map[c] = nc;
            }
            foreach (var ch in st.children)
            {
                var cc = CloneTree(ch.gameObject, map, made);
                cc.transform.SetParent(dt, false);
            }
            return dst;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            bool native = src.GetType().Assembly == StubAssembly;
            foreach (var f in AllFields(src.GetType()))
                if (Serialized(f, native)) f.SetValue(dst, CopyValue(f.GetValue(src), map, f.FieldType));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, Type declared)
        {
            switch (v)
            {
                case null: return null;
                case Object uo: return map.TryGetValue(uo, out var m) ? m : uo;
                case string _: return v;
                case Array arr:
                    var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, null), i);
                    return na;
            }
            var t = v.GetType();
            if (ListType(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, null));
                return nl;
            }
            if (SerializableClass(t))
            {
                var nv = Activator.CreateInstance(t, true);
                CopyFields(v, nv, map);
                return nv;
            }
            // Any other class instance, such as a Dictionary or a class without [Serializable], is
            // passed on as the same reference, so the original and the clone share it. Unity does
            // not serialize such fields, so its Instantiate leaves them as the new instance's own
            // initializers set them.
            return v;
        }
    }
}
