/*
 * Keeps registries of callbacks keyed by a hash of an animator state's full path, and runs them
 * when a state is entered, updated or exited. Each registry maps an instance ID to state hashes to
 * actions. The Run methods merge the entries of every instance ID before matching the given state
 * hash. A state behaviour drives it: Run_Join_event on entry, Run_Update and
 * Run_AnimationEvent_Between each frame with the normalized time, and Run_Exit_event on exit. A
 * short history of recently entered state hashes is also kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace GARMERO.Animation
{
    /// <summary>
    /// One instance serves one Animator. Its constructor stores events under that Animator's
    /// instance ID, while the Add methods accept any ID.
    /// </summary>
    public class AnimationEventer
    {
        public Animator m_animator;
        private int m_animator_instanceID;
        private int max_layer;
        /// <summary>
        /// History of entered state hashes, oldest first, capped by AddPreAnimation.
        /// </summary>
        List<int> preanimation = new();
        private float time_;
        public void AddPreAnimation(int statehashname)
        {
            // Trims before adding, so the list tops out at seven: with seven entries the oldest is
            // dropped, and the new one makes seven again.
            if (preanimation.Count > 6) preanimation.RemoveAt(0);
            preanimation.Add(statehashname);
        }
        public int GetPreAnimationname()
        {
            // Returns the most recently added hash, or -1 when nothing has been recorded.
            if (preanimation.Count <= 0) return -1;
            return preanimation[preanimation.Count - 1];
        }
        private Dictionary<int, Hashname_AnimationEvent> layer_invoked_event = new();

        public void Add_AnimationEvent_Between(int instanceid, float a, float b, string animation_fullname_, Action action)
        {
            // Hashing with Animator.StringToHash lets the name match
            // AnimatorStateInfo.fullPathHash.
            int hashname = Animator.StringToHash(animation_fullname_);
            var animationEvent_Between = new AnimationEvent_Between(hashname, a, b, action);
            // Inner dictionary and list are created on first use, so no instance ID has to be
            // registered beforehand.
            if (!animationEvent_Betweens.ContainsKey(instanceid))
            {
                animationEvent_Betweens.Add(instanceid, new());
            }
            if (!animationEvent_Betweens[instanceid].ContainsKey(hashname))
            {
                animationEvent_Betweens[instanceid].Add(hashname, new());
            }
            animationEvent_Betweens[instanceid][hashname].Add(animationEvent_Between);
        }
        public void Run_AnimationEvent_Between(int fullPathHash, float normalizedTime_)
        {
            // Union merges the lists of all instance IDs and drops equal entries, so an identical
            // window registered under two IDs runs once per call.
            var animationEvent_Between_events = Enumerable.Empty<AnimationEvent_Between>();
            foreach (var item in animationEvent_Betweens)
            {
                if (item.Value.ContainsKey(fullPathHash))
                {
                    animationEvent_Between_events = animationEvent_Between_events.Union(item.Value[fullPathHash]);
                }
            }
            foreach (var item in animationEvent_Between_events)
            {
                // Both ends are inclusive and the check repeats on every call, so the action runs
                // each frame the time lies in the window. With a=0.2 and b=0.4, times 0.2, 0.3 and
                // 0.4 all fire.
                if (normalizedTime_ >= item.a_normalizedTime && normalizedTime_ <= item.b_normalizedTime)
                {
                    item.action.Invoke();
                }
            }
        }
        /// <summary>
        /// For Continous Animation Clip
        /// </summary>
        private Dictionary<int, Dictionary<int, List<Action>>> animationevents_exit = new();
        /// <summary>
        /// For Continous Animation Clip
        /// </summary>
        private Dictionary<int, Dictionary<int, List<Action>>> animationevents_join = new();
        /// <summary>
        /// Point events per instance ID. Judgeisnull must create the list before Add_AnimationEvent
        /// indexes it.
        /// </summary>
        private Dictionary<int, List<AnimationEvent>> animationevents = new();
        public Dictionary<int, Dictionary<int, List<AnimationEvent_Between>>> animationEvent_Betweens = new();
        /// <summary>
        /// max_layer_ sets how many layer entries are prepared. The given events go under the
        /// Animator's own instance ID, and a null list is accepted.
        /// </summary>
        public AnimationEventer(Animator animator, List<AnimationEvent> events, int max_layer_ = 3)
        {
            m_animator = animator;
            m_animator_instanceID = m_animator.GetInstanceID();
            max_layer = max_layer_;
            for (int i = 0; i < max_layer_; i++)
            {
                layer_invoked_event.Add(i, new());
            }
            Judgeisnull(m_animator_instanceID);
            Add_AnimationEvent(m_animator_instanceID, events);

        }
        public void Add_AnimationEvent(int game_object_instanceid, float normalizedTime_, string animation_fullname_, Action action_)
        {
            Judgeisnull(game_object_instanceid);
            animationevents[game_object_instanceid].Add(new AnimationEvent() { normalizedTime = normalizedTime_, animation_fullhashname = Animator.StringToHash(animation_fullname_), action = action_ });
        }
        public void Add_AnimationEvent(int game_object_instanceid, List<AnimationEvent> events)
        {
            Judgeisnull(game_object_instanceid);
            if (events == null) return;
            foreach (var item in events)
            {
                animationevents[game_object_instanceid].Add(item);
            }
        }
        public void Add_Join_Event(int game_object_instanceid, string animation_fullname_, Action action_)
        {
            int hash = Animator.StringToHash(animation_fullname_);
            if (!animationevents_join.ContainsKey(game_object_instanceid))
            {
                animationevents_join.Add(game_object_instanceid, new());
            }
            if (!animationevents_join[game_object_instanceid].ContainsKey(hash))
            {
                animationevents_join[game_object_instanceid].Add(hash, new());
            }
            animationevents_join[game_object_instanceid][hash].Add(action_);
        }
        public void Run_Join_event(int fullPathHash)
        {
            // Actions from every instance ID registered for this hash are merged. Union drops a
            // delegate added twice, so it runs once.
            var actions = Enumerable.Empty<Action>();
            foreach (var item in animationevents_join)
            {
                if (item.Value.ContainsKey(fullPathHash))
                {
                    actions = actions.Union(item.Value[fullPathHash]);
                }
            }
            foreach (var item in actions)
            {
                item.Invoke();
            }
        }
        public void Add_Exit_Event(int game_object_instanceid, string animation_fullname_, Action action_)
        {
            int hash = Animator.StringToHash(animation_fullname_);
            if (!animationevents_exit.ContainsKey(game_object_instanceid))
            {
                animationevents_exit.Add(game_object_instanceid, new());
            }
            if (!animationevents_exit[game_object_instanceid].ContainsKey(hash))
            {
                animationevents_exit[game_object_instanceid].Add(hash, new());
            }
            animationevents_exit[game_object_instanceid][hash].Add(action_);
        }
        public void Run_Exit_event(int fullPathHash)
        {
            var actions = Enumerable.Empty<Action>();
            foreach (var item in animationevents_exit)
            {
                if (item.Value.ContainsKey(fullPathHash))
                {
                    actions = actions.Union(item.Value[fullPathHash]);
                }
            }
            foreach (var item in actions)
            {
                item.Invoke();
            }
        }
        /// <summary>
        /// Empties the four registries but leaves the state history. Later Add calls rebuild the
        /// entries.
        /// </summary>
        public void ClearAll()
        {
            animationevents_exit?.Clear();
            animationevents?.Clear();
            animationevents_join?.Clear();
            animationEvent_Betweens?.Clear();
        }
        /// <summary>
        /// recommand use in update
        /// </summary>
        /// <param name="fullPathHash"></param>
        /// <param name="animationNormaLizetime"></param>
        /// <returns></returns>
        public IEnumerable<AnimationEvent> Run_Update(int fullPathHash, float animationNormaLizetime)
        {
            // Returns every event for the state whose time is at or before the given time, not
            // only the ones newly reached, so the caller must exclude events it already ran. The
            // query is lazy and is evaluated only when enumerated.
            IEnumerable<AnimationEvent> events = Enumerable.Empty<AnimationEvent>();
            foreach (var item in animationevents)
            {
                events = events.Union(item.Value);
            }
            return events.Where(p => p.animation_fullhashname == fullPathHash && p.normalizedTime <= animationNormaLizetime);
        }
        /// <summary>
        /// Builds an event with the name hashed, for the list taken by the constructor or by
        /// Add_AnimationEvent.
        /// </summary>
        public static AnimationEvent GetAnimationEvent(float normalizedTime_, string animation_fullname_, Action action_)
        {
            return new AnimationEvent() { normalizedTime = normalizedTime_, animation_fullhashname = Animator.StringToHash(animation_fullname_), action = action_ };
        }
        /// <summary>
        /// Drops every kind of event registered under that ID. The state history is untouched.
        /// </summary>
        public void RemoveAnimationEvent_InstanceID(int GetInstanceID)
        {
            animationevents.Remove(GetInstanceID);
            animationevents_exit.Remove(GetInstanceID);
            animationevents_join.Remove(GetInstanceID);
            animationEvent_Betweens.Remove(GetInstanceID);
        }


        /// <summary>
        /// Creates an empty list for the ID if absent. This lets both Add_AnimationEvent overloads
        /// index animationevents directly.
        /// </summary>
        private void Judgeisnull(int instanceid)
        {
            if (!animationevents.ContainsKey(instanceid))
            {
                animationevents.Add(instanceid, new List<AnimationEvent>());
            }
        }
    }
    [Serializable]
    public struct Hashname_AnimationEvent
    {
        /// <summary>
        /// evryframe next_normalizedTime=normalized_time +1/clip.frameRate
        /// </summary>
        public float before_oneframenormalizetime;
        /// <summary>
        /// current fullPathHash
        /// </summary>
        public int? fullPathHash;
        /// <summary>
        /// current animation _normalizedTime
        /// </summary>
        public float before_normalizedtime;
        /// <summary>
        /// container all Invoked action
        /// </summary>
        public List<AnimationEvent> animationEvent;
    }
    [Serializable]
    public struct AnimationEvent
    {
        /// <summary>
        /// AnimationEvent normalizedTime! Note: "normalized" means unit interval
        /// normalizedTime between 0 ~ 1。
        /// normalizedTime = 0, a new animator start.
        /// normalizedTime = 1, current animaotr finish even thought loop=true.
        /// 动画事件的时间 比如0.1 就是执行到1/10 这个动画就执行时间设置好的事件  
        /// 范围是0-1 指的是动画播放到1%-100%   
        /// </summary>
        public float normalizedTime;//sample time 
        /// <summary>
        /// Hash of the state's full path from Animator.StringToHash, compared with
        /// AnimatorStateInfo.fullPathHash.
        /// </summary>
        public int animation_fullhashname;
        public Action action;
    }
    /// <summary>
    /// AnimationEventerState reads the eventer through this interface from the Animator's
    /// GameObject on state entry.
    /// </summary>
    public interface IAnimationEventer
    {
        AnimationEventer AnimationEventer { get; set; }
    }
    public struct AnimationEvent_Between
    {
        public int fullPathHash;

        /// <summary>
        /// Lower and upper bounds of the window. When a is greater than b, no time matches.
        /// </summary>
        public float a_normalizedTime;
        public float b_normalizedTime;
        public Action action;

        public AnimationEvent_Between(int fullPathHash, float a, float b, Action action)
        {
            this.fullPathHash = fullPathHash;
            a_normalizedTime = a;
            b_normalizedTime = b;
            this.action = action;
        }
    }
}
