// Stand-in for Unity (UnityEngine): the host's frame loop (Engine), coroutines, Instantiate's cloning. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Host: runs frames in Unity's order and resets the world between runs.</summary>
    public static class Engine
    {
        internal static readonly List<Component> all = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static int tick;

        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.now += deltaTime;
            SceneManager.LoadDue();
            foreach (var mb in Scripts())
                if (!mb.started && mb.awoken && Live(mb)) { mb.started = true; mb.Call("Start"); }
            // FixedUpdate and Physics.Step run exactly once per frame with the frame's deltaTime,
            // unlike Unity, which runs them at a fixed timestep zero or more times per frame.
            Message("FixedUpdate");
            Physics.Step(deltaTime);
            RunCoroutines(w => w is WaitForFixedUpdate);
            Message("Update");
            RunCoroutines(w => !(w is WaitForFixedUpdate || w is WaitForEndOfFrame));
            foreach (var c in all.ToArray()) if (c is Animator a && a.isActiveAndEnabled) a.stateTime += deltaTime;
            Message("LateUpdate");
            foreach (var c in all.ToArray()) if (c is AudioSource s) s.Advance(deltaTime);
            RunCoroutines(w => w is WaitForEndOfFrame);
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            coroutines.RemoveAll(c => c.done);
        }

        public static void Reset()
        {
            foreach (var c in all) { c.destroyed = true; c.go.destroyed = true; }
            all.Clear(); coroutines.Clear(); destroyQueue.Clear();
            Time.now = 0; Time.deltaTime = 0; Time.frameCount = 0;
            SceneManager.Clear();
            InputSystem.InputSystem.actions = new InputActionAsset();
            Physics.contacts.Clear();
        }

        static bool Live(Behaviour b) => !b.destroyed && b.enabledFlag && b.go.activeInHierarchy;
        static IEnumerable<MonoBehaviour> Scripts() { foreach (var c in all.ToArray()) if (c is MonoBehaviour mb) yield return mb; }
        static void Message(string name)
        {
            foreach (var mb in Scripts()) if (mb.started && Live(mb) && mb.Has(name)) mb.Call(name);
        }

        static void RunCoroutines(Func<object, bool> phase)
        {
            tick++;
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || !phase(c.wait)) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                bool ready = c.wait switch
                {
                    WaitForFixedUpdate or WaitForEndOfFrame => tick > c.waitTick,
                    Coroutine other => other.done,
                    AsyncOperation op => op.isDone,
                    _ => Time.frameCount > c.waitFrame && Time.now + 1e-5 >= c.waitUntil,
                };
                if (ready) Step(c);
            }
        }

        internal static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e) { c.done = true; Debug.LogException(e); return; }
            c.wait = c.routine.Current;
            c.waitFrame = Time.frameCount;
            c.waitTick = tick;
            // WaitForSecondsRealtime counts the same simulated Time.now as WaitForSeconds, unlike
            // Unity, where it follows unscaled real time.
            c.waitUntil = Time.now + (c.wait is WaitForSeconds s ? s.seconds : c.wait is WaitForSecondsRealtime r ? r.seconds : 0);
        }

        internal static void Enable(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; b.OnAwakeInternal(); }
            if (b.enabledFlag && !b.enabledCalled && !b.destroyed && b.go.activeInHierarchy) { b.enabledCalled = true; b.OnEnableInternal(); }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            b.OnDisableInternal();
        }

        internal static void SetActiveTree(GameObject go, bool active)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (active) { if (go.activeInHierarchy) Enable(b); }
                else { Disable(b); if (b is MonoBehaviour mb) mb.StopAllCoroutines(); }
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) SetActiveTree(child.gameObject, active);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) SetActiveTree(go, false);
                Remove(go);
                go.transform.SetParent(null, false);
            }
            else if (obj is Component c)
            {
                Remove(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Remove(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) Remove(child.gameObject);
            foreach (var c in go.components.ToArray()) Remove(c);
            go.destroyed = true;
        }

        static void Remove(Component c)
        {
            if (c is Behaviour b) { Disable(b); if (b.awoken) b.OnDestroyInternal(); }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            c.destroyed = true;
            all.Remove(c);
        }
    }

    /// <summary>Instantiate's copy of a GameObject subtree and of its serialized fields.</summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(srcGo.transform, map);
            copy.name = srcGo.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (copy.activeInHierarchy) Engine.SetActiveTree(copy, true);
            return map[original];
        }

        static GameObject CopyTree(Transform src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.gameObject.name, src is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = src.gameObject.tag; go.layer = src.gameObject.layer; go.activeSelfFlag = src.gameObject.activeSelfFlag;
            var t = go.transform;
            t.localPosition = src.localPosition; t.localRotation = src.localRotation; t.localScale = src.localScale;
            if (src is RectTransform r) ((RectTransform)t).sizeDelta = r.sizeDelta;
            map[src.gameObject] = go; map[src] = t;
            foreach (var c in src.gameObject.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
                go.Attach(n);
                map[c] = n;
            }
            foreach (var child in src.children)
            {
                var cgo = CopyTree(child, map);
                cgo.transform.SetParent(t, false);
            }
            return go;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            bool engine = type.Assembly == typeof(Cloner).Assembly;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (engine || f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        yield return f;
        }

        /// <summary>
        /// A struct passes only when it is declared in this assembly, and the last clause needs a
        /// class. So a script's [Serializable] struct field is not copied by Instantiate here,
        /// unlike Unity, which serializes it.
        /// </summary>
        static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsValueType && t.Assembly == typeof(Cloner).Assembly)
            || (t.IsArray && Serializable(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
            || (t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && t.Attributes.HasFlag(TypeAttributes.Serializable) && !t.IsGenericType);

        /// <summary>What Unity's serializer gives a new component: "" for null strings, empty lists and arrays.</summary>
        internal static void Prepare(object target)
        {
            if (target.GetType().Assembly == typeof(Cloner).Assembly) return;
            foreach (var f in Fields(target.GetType()))
                if (f.GetValue(target) == null && HasEmpty(f.FieldType)) f.SetValue(target, Empty(f.FieldType));
        }

        static bool HasEmpty(Type t) => t == typeof(string) || t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        static object Empty(Type t) => t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            // A null field whose type is a [Serializable] class stays null in the clone, whereas
            // Unity's serializer gives it a new instance.
            if (value == null) return HasEmpty(type) ? Empty(type) : null;
            var t = value.GetType();
            if (t.IsValueType || t == typeof(string) || depth > 7) return value;
            if (value is Array a)
            {
                var arr = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return arr;
            }
            if (value is IList list)
            {
                var l = (IList)Activator.CreateInstance(t);
                var et = t.GetGenericArguments()[0];
                foreach (var item in list) l.Add(Copy(item, et, map, depth + 1));
                return l;
            }
            // The copy keeps the value's runtime type, so a subclass stays a subclass, whereas
            // Unity without SerializeReference rebuilds it as the field's declared type.
            var n = RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, n, map, depth + 1);
            return n;
        }
    }
}
