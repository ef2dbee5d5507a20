/*
 * Drives AnimationEventerState the way the Animator would and checks which registered actions fire
 * and when. Each test builds an AnimationEventer on the Owner component, registers actions under
 * an instance id and a full state name, plays states through Play, and compares the log with
 * expected strings. Log builds actions that stamp their label with the shared time field, which
 * Play sets before every update and before the exit, so each entry shows the normalizedTime at
 * which it fired. xUnit creates a new instance for each test, so the player, state and log start
 * fresh every time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GARMERO.Animation;
using UnityEngine;
using Xunit;

namespace GARMERO.Animation.Tests
{
    public class AnimationEventerTests
    {
        private const string Run = "Base Layer.Run";
        private const string Attack = "Base Layer.Attack";
        private readonly GameObject player = new();
        private readonly Animator animator;
        private readonly Owner owner;
        /// <summary>
        /// One state object serves every Play in a test, the way a single behaviour on the
        /// controller would be entered again and again.
        /// </summary>
        private readonly AnimationEventerState state = new();
        private readonly List<string> log = new();
        private float time;

        public AnimationEventerTests()
        {
            animator = player.AddComponent<Animator>();
            // The state is handed only the animator, so Owner sits on the same GameObject as the
            // animator.
            owner = player.AddComponent<Owner>();
        }

        private int id => player.GetInstanceID();

        /// <summary>
        /// Each call replaces the owner's eventer; events may be left null when nothing is listed
        /// up front.
        /// </summary>
        private AnimationEventer Eventer(List<AnimationEvent> events = null)
        {
            owner.AnimationEventer = new AnimationEventer(animator, events);
            return owner.AnimationEventer;
        }

        private Action Log(string text)
        {
            // Invariant culture keeps the stamp as "0.30" whatever the machine's locale.
            return () => log.Add($"{text}@{time.ToString("0.00", CultureInfo.InvariantCulture)}");
        }

        // As the Animator does: enter, one update a frame at 0, step, 2 * step..., then exit.
        private void Play(string name, bool loop, float step, int frames, float exit)
        {
            var info = new AnimatorStateInfo { fullPathHash = Animator.StringToHash(name), loop = loop };
            time = 0;
            state.OnStateEnter(animator, info, 0);
            for (int frame = 0; frame < frames; frame++)
            {
                // With step 0.3 and 9 frames the updates run at 0, 0.3, ... 2.4; time is set
                // before the call so actions record this frame.
                info.normalizedTime = time = frame * step;
                state.OnStateUpdate(animator, info, 0);
            }
            info.normalizedTime = time = exit;
            state.OnStateExit(animator, info, 0);
        }

        [Fact]
        public void OneShotState_FiresEachTimedEventOnceWhenReached_OnlyForItsOwnState()
        {
            var eventer = Eventer(new() { AnimationEventer.GetAnimationEvent(0.3f, Run, Log("listed")) });
            eventer.Add_AnimationEvent(id, 0.5f, Run, Log("added"));
            eventer.Add_AnimationEvent(id, 0.1f, Attack, Log("other state"));

            // Updates run from 0 to 1.2 and the exit at 1.3; only the two Run events fire, each
            // once, and the Attack event never does.
            Play(Run, false, 0.1f, 13, 1.3f);

            Assert.Equal(new[] { "listed@0.30", "added@0.50" }, log);
        }

        [Fact]
        public void LoopingState_FiresTimedEventsOncePerCycle_AnEventAtOneIncluded()
        {
            var eventer = Eventer();
            eventer.Add_AnimationEvent(id, 0.5f, Run, Log("half"));
            eventer.Add_AnimationEvent(id, 1f, Run, Log("end"));

            // Frames at 0.3 steps pass 1 and 2 without landing on them.
            Play(Run, true, 0.3f, 9, 2.4f);

            // 0.5 is first passed at 0.6 and 1 at 1.2, then again at 1.5 and 2.1 in the second
            // cycle.
            Assert.Equal(new[] { "half@0.60", "end@1.20", "half@1.50", "end@2.10" }, log);
        }

        [Theory]
        // Left after the last update at 0.9: the due events are caught up, then the exit actions.
        [InlineData(false, 1.0f, "late@1.00 end@1.00 exit@1.00")]
        // Left before one full play: only the exit actions, though 0.95 has passed.
        [InlineData(false, 0.97f, "exit@0.97")]
        // A loop left at 2.5 is halfway through its third cycle: nothing of that cycle is due.
        [InlineData(true, 2.5f, "late@1.00 end@1.00 late@2.00 end@2.00 exit@2.50")]
        public void Exit_CatchesUpDueTimedEvents_ThenRunsExitActions(bool loop, float exit, string expected)
        {
            var eventer = Eventer();
            eventer.Add_AnimationEvent(id, 0.95f, Run, Log("late"));
            eventer.Add_AnimationEvent(id, 1f, Run, Log("end"));
            eventer.Add_Exit_Event(id, Run, Log("exit"));

            // A loop gets 25 frames, ending at 2.4; a one-shot gets 10, ending at 0.9.
            Play(Run, loop, 0.1f, loop ? 25 : 10, exit);

            Assert.Equal(expected, string.Join(" ", log));
        }

        [Fact]
        public void EnterEvents_RunOnEnter_AndSeeTheStateEnteredBefore()
        {
            var eventer = Eventer();
            eventer.Add_Join_Event(id, Run, () => log.Add($"run after {eventer.GetPreAnimationname()}"));
            eventer.Add_Join_Event(id, Attack, () => log.Add($"attack after {eventer.GetPreAnimationname()}"));

            Play(Run, true, 0.1f, 3, 0.3f);
            Play(Attack, false, 0.1f, 3, 0.3f);

            // -1 stands for no earlier state; the Attack enter action sees the hash of Run,
            // entered before it.
            Assert.Equal(new[] { "run after -1", $"attack after {Animator.StringToHash(Run)}" }, log);
        }

        [Fact]
        public void RangeEvents_RunOnEveryUpdateInsideTheRange_EndsIncluded()
        {
            Eventer().Add_AnimationEvent_Between(id, 0.2f, 0.4f, Run, Log("between"));

            Play(Run, false, 0.1f, 10, 1f);

            // Frames at 0.2, 0.3 and 0.4 all fire, so both ends of the range count.
            Assert.Equal(new[] { "between@0.20", "between@0.30", "between@0.40" }, log);
        }

        [Fact]
        public void Owners_AreMerged_OneCanBeRemoved_AndAllCleared()
        {
            var eventer = Eventer();
            int weapon = new GameObject().GetInstanceID();
            var shared = Log("shared");
            eventer.Add_AnimationEvent(id, 0.2f, Run, Log("player"));
            eventer.Add_AnimationEvent(weapon, 0.4f, Run, Log("weapon"));
            eventer.Add_AnimationEvent(id, 0.6f, Run, shared);
            eventer.Add_AnimationEvent(weapon, 0.6f, Run, shared);
            eventer.Add_Join_Event(id, Run, shared);
            eventer.Add_Join_Event(weapon, Run, shared);
            eventer.Add_Exit_Event(weapon, Run, Log("weapon exit"));

            Play(Run, false, 0.1f, 10, 1f);
            // The shared action, added under both owners for the same time and for entry, fires
            // once each time.
            Assert.Equal(new[] { "shared@0.00", "player@0.20", "weapon@0.40", "shared@0.60", "weapon exit@1.00" }, log);

            log.Clear();
            eventer.RemoveAnimationEvent_InstanceID(weapon);
            // An id with no events changes nothing.
            eventer.RemoveAnimationEvent_InstanceID(-1);
            Play(Run, false, 0.1f, 10, 1f);
            Assert.Equal(new[] { "shared@0.00", "player@0.20", "shared@0.60" }, log);

            log.Clear();
            eventer.ClearAll();
            Play(Run, false, 0.1f, 10, 1f);
            Assert.Empty(log);

            // After ClearAll the eventer still takes new events and fires them.
            eventer.Add_AnimationEvent(id, 0.2f, Run, Log("again"));
            Play(Run, false, 0.1f, 10, 1f);
            Assert.Equal(new[] { "again@0.20" }, log);
        }

        /// <summary>
        /// Gives the state an IAnimationEventer to find on the player.
        /// </summary>
        private class Owner : MonoBehaviour, IAnimationEventer
        {
            public AnimationEventer AnimationEventer { get; set; }
        }
    }
}
