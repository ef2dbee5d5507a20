/*
 * Animator state behaviour that feeds the state's hash and normalized time into the
 * AnimationEventer found on the Animator's GameObject. On entry it runs the join actions and
 * records the state. Each update fires point events once per loop cycle, plus any window events.
 * On exit it fires events still pending once the clip has completed, then runs the exit actions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace GARMERO.Animation
{
    public class AnimationEventerState : StateMachineBehaviour
    {
        private AnimationEventer animationEventer;
        /// <summary>
        /// Point events already fired in the current cycle. Except filters them out of each
        /// Run_Update result.
        /// </summary>
        private List<AnimationEvent> invoked_event;
        /// <summary>
        /// Completed loops, subtracted from normalizedTime so the time stays within one cycle.
        /// </summary>
        private int cycle_count;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animationEventer = animator.GetComponent<IAnimationEventer>().AnimationEventer;
            animationEventer.Run_Join_event(stateInfo.fullPathHash);
            animationEventer.AddPreAnimation(stateInfo.fullPathHash);
            invoked_event = new();
            cycle_count = 0;
        }
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (animationEventer != null)
            {
                // normalizedTime 2.3 with cycle_count 2 gives 0.3. A looping state at 1.02 with
                // cycle_count 0 clamps to 1 and fires the remaining events. It then counts the
                // cycle and clears the fired list, so next frame 1.05 gives 0.05 and the events
                // can fire again.
                float time = stateInfo.normalizedTime - cycle_count;
                if (stateInfo.loop)
                {
                    if (time >= 1) time = 1;
                    var events = animationEventer.Run_Update(stateInfo.fullPathHash, time).Except(invoked_event);
                    foreach (var item in events)
                    {
                        item.action.Invoke();
                        invoked_event.Add(item);
                    }
                    animationEventer.Run_AnimationEvent_Between(stateInfo.fullPathHash, time);
                    if (time >= 1)
                    {
                        cycle_count++;
                        invoked_event = new();//run once
                    }
                }
                else
                {
                    // Without looping the time is neither clamped nor reset, so each event fires
                    // at most once per entry into the state.
                    var events = animationEventer.Run_Update(stateInfo.fullPathHash, time).Except(invoked_event);
                    foreach (var item in events)
                    {
                        item.action.Invoke();
                        invoked_event.Add(item);
                    }
                    animationEventer.Run_AnimationEvent_Between(stateInfo.fullPathHash, time);
                }
            }
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (animationEventer != null)
            {
                // Once the clip has reached its end, events the last update missed are fired
                // before the exit actions.
                if (stateInfo.normalizedTime >= 1)
                {
                    foreach (var item in animationEventer.Run_Update(stateInfo.fullPathHash, stateInfo.normalizedTime - cycle_count).Except(invoked_event))
                    {
                        item.action.Invoke();
                        invoked_event.Add(item);
                    }
                }

                animationEventer.Run_Exit_event(stateInfo.fullPathHash);
            }
        }
        public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
