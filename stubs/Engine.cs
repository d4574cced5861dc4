// A plain stand-in for the Unity engine's player loop, and the few calls the host side needs: start a
// run, build prefabs, set serialized fields as a scene file does, step a frame, find live components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FixedStep = 0.02f;
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private class Routine : Coroutine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public object Wait;
            public float Until;
            public int Frame;
        }

        private static readonly List<Component> s_Components = new List<Component>();
        private static readonly List<Component> s_Unstarted = new List<Component>();
        private static readonly List<GameObject> s_Doomed = new List<GameObject>();
        private static readonly List<Routine> s_Routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static float s_FixedTime;
        private static int s_Frame;

        /// <summary>
        /// Starts a fresh run: destroys all that the last one left, resets the clocks, then calls every
        /// [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)] method of the scripts' assembly.
        /// </summary>
        public static void Start(Assembly scripts)
        {
            foreach (var component in s_Components)
                Destroy(component.gameObject);
            Flush();
            Time.time = Time.unscaledTime = s_FixedTime = 0;

            foreach (var type in scripts.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)
                        method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// An object that is not in the scene: it never starts or updates, and Instantiate copies it.
        /// </summary>
        public static GameObject Prefab(string name) => new GameObject(name, false);

        /// <summary>
        /// Sets a serialized field by name, as a scene file or the inspector does. A property's name
        /// reaches its backing field.
        /// </summary>
        public static void Set(object target, string name, object value) => Field(target.GetType(), name).SetValue(target, value);
        public static T Get<T>(object target, string name) => (T)Field(target.GetType(), name).GetValue(target);

        public static List<T> Live<T>() => s_Components.OfType<T>().ToList();

        /// <summary>
        /// One frame: Start for what was added, the fixed steps the frame covers, Update, then the
        /// coroutines waiting on the frame and those waiting on its end.
        /// </summary>
        public static void Step(float deltaTime)
        {
            s_Frame++;
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;

            for (s_FixedTime += deltaTime; s_FixedTime >= FixedStep; s_FixedTime -= FixedStep)
            {
                Send("FixedUpdate");
                Resume(routine => routine.Wait is WaitForFixedUpdate);
            }

            Send("Update");
            Resume(routine => routine.Frame < s_Frame && routine.Wait switch
            {
                null => true,
                WaitForSeconds _ => Time.time >= routine.Until,
                WaitForSecondsRealtime _ => Time.unscaledTime >= routine.Until,
                _ => false
            });
            Resume(routine => routine.Wait is WaitForEndOfFrame);
        }

        internal static void Register(Component component)
        {
            s_Components.Add(component);
            s_Unstarted.Add(component);
        }

        internal static void Destroy(GameObject obj)
        {
            if (!obj.destroyed && !s_Doomed.Contains(obj))
                s_Doomed.Add(obj);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { Owner = owner, Body = body };
            s_Routines.Add(routine);
            Advance(routine);
            return routine;
        }

        internal static void StopCoroutine(Coroutine routine) => s_Routines.Remove((Routine)routine);

        private static void Advance(Routine routine)
        {
            if (!routine.Body.MoveNext())
            {
                s_Routines.Remove(routine);
                return;
            }

            routine.Wait = routine.Body.Current;
            routine.Frame = s_Frame;
            routine.Until = routine.Wait is WaitForSeconds wait ? Time.time + wait.seconds
                          : routine.Wait is WaitForSecondsRealtime realtime ? Time.unscaledTime + realtime.seconds : 0;
        }

        private static void Resume(Func<Routine, bool> due)
        {
            foreach (var routine in s_Routines.Where(due).ToList())
                Advance(routine);
            Flush();
        }

        private static void Send(string message)
        {
            while (s_Unstarted.Count > 0)
            {
                var component = s_Unstarted[0];
                s_Unstarted.RemoveAt(0);
                Call(component, "Start");
            }
            Flush();

            foreach (var component in s_Components.ToList())
                Call(component, message);
            Flush();
        }

        private static void Call(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!s_Messages.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(message, Members, Type.EmptyTypes);
                s_Messages[key] = method;
            }

            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Carries out the deferred destroys: the object and its children leave the scene, their
        /// OnDestroy runs and their coroutines stop.
        /// </summary>
        private static void Flush()
        {
            while (s_Doomed.Count > 0)
            {
                var obj = s_Doomed[0];
                s_Doomed.RemoveAt(0);
                if (obj.destroyed)
                    continue;

                obj.destroyed = true;
                obj.parent?.children.Remove(obj);
                s_Doomed.AddRange(obj.children);
                foreach (var component in obj.components)
                {
                    s_Components.Remove(component);
                    s_Unstarted.Remove(component);
                    Call(component, "OnDestroy");
                }
            }

            s_Routines.RemoveAll(routine => routine.Owner.gameObject.destroyed);
        }

        private static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Members) ?? type.GetField($"<{name}>k__BackingField", Members);
                if (field != null)
                    return field;
            }

            throw new MissingFieldException(name);
        }
    }
}
