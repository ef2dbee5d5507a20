// Stand-in for the Unity engine, which can't be had here. It holds only the UnityEngine types and
// members that GARMERO.Animation, its example and its tests call, written from those callers; it is
// not Unity, and nothing here runs an Animator: the example and the tests play the engine's part.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int next_instance_id;
        private readonly int instance_id;

        public Object()
        {
            instance_id = System.Threading.Interlocked.Increment(ref next_instance_id);
        }

        /// <summary>
        /// Unique for each object while the program runs.
        /// </summary>
        public int GetInstanceID()
        {
            return instance_id;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        /// <summary>
        /// The first component that is a T, a class or an interface it implements; default if none.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (var component in components)
            {
                if (component is T found) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Animator : Component
    {
        /// <summary>
        /// FNV-1a over the name's UTF-16 code units: the same name gives the same int on every run.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }
    }

    /// <summary>
    /// What the Animator hands to a StateMachineBehaviour; the engine's side sets it.
    /// </summary>
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }
        /// <summary>
        /// Progress in plays of the state: 0.5 is halfway through the first, 2.3 is in the third.
        /// </summary>
        public float normalizedTime { get; set; }
        public bool loop { get; set; }
    }

    public abstract class StateMachineBehaviour
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
