/*
 * Bridges a Spine SkeletonAnimation's animation-state callbacks into PlayMaker. OnEnter subscribes
 * four handlers, and OnExit unsubscribes them from the same stored skeleton. The Start, End and
 * Complete handlers write the animation name and a fixed label into optional string variables,
 * then send their matching FSM event. Custom Spine events are matched by name against the events
 * list. Finish is called only when no usable skeleton is found, so otherwise the action keeps
 * listening until the state exits.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
  [ActionCategory("Spine"), Tooltip("")]
  public class SpineEventAction : FsmStateAction
  {
    [RequiredField, CheckForComponent(typeof(SkeletonAnimation)), Tooltip("")]
    public FsmOwnerDefault gameObject;

    [UIHint(UIHint.Variable), Tooltip("Stores to what animation name called event belogs.")]
    public FsmString animationName;

    [UIHint(UIHint.Variable), Tooltip("Stores what event name was called.")]
    public FsmString eventName;

    [UIHint(UIHint.Variable), Tooltip("Stores loops count.")]
    public FsmInt loopCount;

    [Tooltip("")]
    public FsmEvent animationStart;

    [Tooltip("")]
    public FsmEvent animationEnd;

    [Tooltip("")]
    public FsmEvent animationComplete;

    [HideInInspector, CompoundArray("Float Switches", "Less Than", "Send Event")]
    public FsmString[] spineEventName;
    public FsmEvent[] sendEventName;

    /// <summary>
    /// Pairs a Spine event name (Key) with the FSM event to send. Key starts as a fresh FsmString,
    /// so HandleEvent can read Key.Value without a null wrapper.
    /// </summary>
    [System.Serializable]
    public class AnimEvent
    {
      public FsmEvent Value;
      public FsmString Key = new FsmString();
    }

    public List<AnimEvent> events;

    private GameObject go;
    /// <summary>
    /// Kept from OnEnter so that OnExit detaches the handlers from the same component they were
    /// attached to.
    /// </summary>
    private SkeletonAnimation skeleton;

    public override void Reset()
    {
      animationName = null;
      eventName = null;
      loopCount = null;

      animationStart = null;
      animationEnd = null;
      animationComplete = null;

      events = new List<AnimEvent>();

      spineEventName = null;
      sendEventName = null;
    }

    public override void OnEnter()
    {
      GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
      if (go != null)
      {
        skeleton = go.GetComponent<SkeletonAnimation>();
        // Handlers are attached only when the component exists and reports itself valid. Otherwise
        // the action logs a warning and finishes at once.
        if (skeleton != null && skeleton.valid)
        {
          skeleton.state.Start += HandleStart;
          skeleton.state.End += HandleEnd;
          skeleton.state.Complete += HandleComplete;
          skeleton.state.Event += HandleEvent;
        }
        else
        {
          Debug.LogWarning("Not valid animation skeleton data!");
          Finish();
        }
      }
      else
      {
        Finish();
      }
    }

    void HandleEvent(Spine.TrackEntry entry, Spine.Event e)
    {
      if (animationName != null)
      {
        animationName.Value = entry.Animation.Name;
      }
      if (eventName != null)
      {
        eventName.Value = e.Data.Name;
      }

      // Every entry whose key equals the Spine event's name fires, so two entries with the same
      // key send two FSM events. Entries without an FSM event are skipped.
      foreach (var evt in events)
      {
        if (evt.Value != null)
        {
          if (evt.Key.Value == e.Data.Name)
          {
            Fsm.Event(evt.Value);
          }
        }
      }
    }

    void HandleStart(Spine.TrackEntry entry)
    {
      if (animationName != null)
      {
        animationName.Value = entry.Animation.Name;
      }
      if (eventName != null)
      {
        eventName.Value = "Animation Start";
      }
      if (animationStart != null)
      {
        Fsm.Event(animationStart);
      }
    }

    void HandleEnd(Spine.TrackEntry entry)
    {
      if (animationName != null)
      {
        animationName.Value = entry.Animation.Name;
      }
      if (eventName != null)
      {
        eventName.Value = "Animation End";
      }
      if (animationEnd != null)
      {
        Fsm.Event(animationEnd);
      }
    }

    void HandleComplete(Spine.TrackEntry entry)
    {
      if (animationName != null)
      {
        animationName.Value = entry.Animation.Name;
      }
      if (eventName != null)
      {
        eventName.Value = "Animation Complete";
      }
      if (animationComplete != null)
      {
        Fsm.Event(animationComplete);
      }
    }

    public override void OnExit()
    {
      // Mirrors the check in OnEnter before removing all four handlers.
      if (skeleton != null && skeleton.valid)
      {
        skeleton.state.Start -= HandleStart;
        skeleton.state.End -= HandleEnd;
        skeleton.state.Complete -= HandleComplete;
        skeleton.state.Event -= HandleEvent;
      }
    }
  }
}
