/*
 * Relays every event the owning FSM receives to a configured target, except events in the
 * exclusion array. Reset fills that array with the Finished event by default.
 */
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Forwards all event received by this FSM to another target. Optionally specify a list of events to ignore.")]
	public class ForwardAllEvents : FsmStateAction	
	{
		[Tooltip("Forward to this target.")]
		public FsmEventTarget forwardTo;
		
		[Tooltip("Don't forward these events.")]
		public FsmEvent[] exceptThese;

		[Tooltip("Should this action eat the events or pass them on.")]
		public bool eatEvents;

		public override void Reset()
		{
			forwardTo = new FsmEventTarget{ target = FsmEventTarget.EventTarget.BroadcastAll};
			exceptThese = new FsmEvent[]{FsmEvent.Finished};
			eatEvents = true;
		}

		public override bool Event(FsmEvent fsmEvent)
		{
			if (exceptThese != null)
			{
				foreach (var otherEvent in exceptThese)
				{
					// An excluded event returns before the relay, so it is neither forwarded nor
					// eaten.
					if (otherEvent == fsmEvent)
						return false;
				}
			}

			Fsm.Event(forwardTo, fsmEvent);
			
			// True consumes the event after forwarding it; false lets it pass on as well.
			return eatEvents;
		}
	}
}
