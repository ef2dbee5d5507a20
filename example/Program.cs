// Plays the Unity engine's part: a GameObject with an Animator and the user's own component, then
// each state entered, updated once a frame with a rising normalizedTime, and left, as the Animator
// would call AnimationEventerState. Each event prints the frame's time when it fires.
using System;
using GARMERO.Animation;
using UnityEngine;

var player = new GameObject();
var animator = player.AddComponent<Animator>();
var owner = player.AddComponent<Player>();
float frame_time = 0;
void Log(string text) => Console.WriteLine($"  {frame_time:0.00}  {text}");

owner.AnimationEventer = new AnimationEventer(animator, new()
{
    AnimationEventer.GetAnimationEvent(0.5f, "Base Layer.Attack", () => Log("Attack: hit at 0.5")),
});
var eventer = owner.AnimationEventer;
int id = player.GetInstanceID();
eventer.Add_AnimationEvent(id, 1f, "Base Layer.Attack", () => Log("Attack: end at 1"));
eventer.Add_AnimationEvent_Between(id, 0.2f, 0.4f, "Base Layer.Attack", () => Log("Attack: hitbox on in [0.2, 0.4]"));
eventer.Add_Join_Event(id, "Base Layer.Attack", () => Log($"Attack: enter, state before: {eventer.GetPreAnimationname()}"));
eventer.Add_Exit_Event(id, "Base Layer.Attack", () => Log("Attack: exit"));
eventer.Add_AnimationEvent(id, 0.25f, "Base Layer.Run", () => Log("Run: left foot at 0.25"));
eventer.Add_AnimationEvent(id, 0.75f, "Base Layer.Run", () => Log("Run: right foot at 0.75"));
eventer.Add_Join_Event(id, "Base Layer.Run", () => Log($"Run: enter, state before: {eventer.GetPreAnimationname()}"));
eventer.Add_Exit_Event(id, "Base Layer.Run", () => Log("Run: exit"));

Play("Base Layer.Run", true, 25);
Play("Base Layer.Attack", false, 10);

// One frame each tenth of a play; the state is left at frame `exit`, where no update runs.
void Play(string name, bool loop, int exit)
{
    var state = new AnimationEventerState();
    var info = new AnimatorStateInfo { fullPathHash = Animator.StringToHash(name), loop = loop };
    Console.WriteLine($"{name} (hash {info.fullPathHash}, {(loop ? "looping" : "one-shot")})");
    frame_time = 0;
    state.OnStateEnter(animator, info, 0);
    for (int frame = 0; frame < exit; frame++)
    {
        info.normalizedTime = frame_time = frame / 10f;
        state.OnStateUpdate(animator, info, 0);
    }
    info.normalizedTime = frame_time = exit / 10f;
    state.OnStateExit(animator, info, 0);
}

class Player : MonoBehaviour, IAnimationEventer
{
    public AnimationEventer AnimationEventer { get; set; }
}
