/*
 * Subscribes to a Spine SkeletonAnimation's state callbacks while the state is active. It sends
 * one FSM event when a callback passes every filter that is set. A filter left empty or None is
 * skipped; the filters are an animation name, an event name and, for custom events, the float, int
 * and string payloads. The Start, End and Complete handlers compare eventName with fixed labels,
 * so setting it to "Animation End" selects only the End callback. OnExit removes the handlers from
 * the skeleton stored in OnEnter.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
  [ActionCategory("Spine"), Tooltip("")]
  public class SpineEventConditionAction : FsmStateAction
  {
    [RequiredField, CheckForComponent(typeof(SkeletonAnimation)), Tooltip("")]
    public FsmOwnerDefault gameObject;

    /// <summary>
    /// These are plain strings rather than FSM variables. string.Empty, the value Reset assigns,
    /// turns the filter off.
    /// </summary>
    [Tooltip("Stores to what animation name called event belogs.")]
    public string animationName;

    [Tooltip("Stores what event name was called.")]
    public string eventName;

    public FsmFloat eventFloat;
    public FsmInt eventInt;
    public FsmString eventString;

    [Tooltip("Stores loops count.")]
    public FsmInt loopCount;

    [Tooltip("Stores loops count.")]
    public FsmEvent conditionEvent;

    public List<string> animations;
    public List<string> events;

    private GameObject go;
    private SkeletonAnimation skeleton;

    public override void Reset()
    {
      animationName = string.Empty;
      eventName = string.Empty;

      loopCount = new FsmInt() { UseVariable = true, Value = 1 };

      animations = null;
      events = null;

      conditionEvent = null;

      // Each is created with UseVariable set and no variable name, so it reads as None. Its
      // payload check in HandleEvent is skipped until a variable is assigned.
      eventFloat = new FsmFloat() { UseVariable = true };
      eventInt = new FsmInt() { UseVariable = true };
      eventString = new FsmString() { UseVariable = true };
    }

    public override void OnEnter()
    {
      GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
      if (go != null)
      {
        skeleton = go.GetComponent<SkeletonAnimation>();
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

    void HandleEvent(Spine.TrackEntry trackEntry, Spine.Event e)
    {
      // cond starts true and each active filter can only clear it, so every set filter must match.
      // With no filter set, every custom event sends conditionEvent.
      bool cond = true;

      Debug.Log(e.Data.Name);
      Debug.LogWarning(eventName);
      Debug.Log(eventString.Value);
      Debug.Log(e.Data.String);

      if (animationName != string.Empty)
      {
        // The name is read from the track's current entry, looked up by the callback's track
        // index, not from trackEntry itself.
        if (animationName != skeleton.state.GetCurrent(trackEntry.TrackIndex).Animation.Name)
        {
          cond = false;
        }
      }

      if (eventName != string.Empty)
      {
        if (eventName != e.Data.Name)
        {
          cond = false;
        }
      }

      // The float payload uses exact equality, so a filter of 0.1 matches only an event whose
      // float is exactly that same value.
      if (!eventFloat.IsNone)
      {
        if (eventFloat.Value != e.Data.Float)
        {
          cond = false;
        }
      }

      if (!eventInt.IsNone)
      {
        if (eventInt.Value != e.Data.Int)
        {
          cond = false;
        }
      }

      if (!eventString.IsNone)
      {
        if (eventString.Value != e.Data.String)
        {
          cond = false;
        }
      }

      if (cond)
      {
        if (conditionEvent != null)
        {
          Fsm.Event(conditionEvent);
        }
      }
    }

    void HandleStart(Spine.TrackEntry trackEntry)
    {
      bool cond = true;

      if (animationName != string.Empty)
      {
        if (animationName != skeleton.state.GetCurrent(trackEntry.TrackIndex).Animation.Name)
        {
          cond = false;
        }
      }

      if (eventName != string.Empty)
      {
        // When eventName is set, the Start callback passes only if it equals "Animation Start". A
        // custom event name here means Start never sends.
        if (eventName != "Animation Start")
        {
          cond = false;
        }
      }

      if (cond)
      {
        if (conditionEvent != null)
        {
          Fsm.Event(conditionEvent);
        }
      }
    }

    void HandleEnd(Spine.TrackEntry trackEntry)
    {
      bool cond = true;

      // A cleared track has no current entry; the one that ended stands in for it.
      if (animationName != string.Empty)
      {
        if (animationName != (skeleton.state.GetCurrent(trackEntry.TrackIndex) ?? trackEntry).Animation.Name)
        {
          cond = false;
        }
      }

      if (eventName != string.Empty)
      {
        if (eventName != "Animation End")
        {
          cond = false;
        }
      }

      if (cond)
      {
        if (conditionEvent != null)
        {
          Fsm.Event(conditionEvent);
        }
      }
    }

    void HandleComplete(Spine.TrackEntry trackEntry)
    {
      bool cond = true;

      // Any loopCount that is not None blocks the Complete match outright; its value is never
      // compared with anything.
      if (!loopCount.IsNone)
      {
        cond = false;
      }

      if (animationName != string.Empty)
      {
        if (animationName != skeleton.state.GetCurrent(trackEntry.TrackIndex).Animation.Name)
        {
          cond = false;
        }
      }

      if (eventName != string.Empty)
      {
        if (eventName != "Animation Complete")
        {
          cond = false;
        }
      }

      if (cond)
      {
        if (conditionEvent != null)
        {
          Fsm.Event(conditionEvent);
        }
      }
    }

    public override void OnExit()
    {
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
