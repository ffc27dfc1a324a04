/*
 * Relays only the events listed in an array to a configured target. An unlisted event, or any
 * event when the array is null, is ignored, and the method returns false.
 */
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Forward an event received by this FSM to another target.")]
	public class ForwardEvent : FsmStateAction	
	{
		[Tooltip("Forward to this target.")]
		public FsmEventTarget forwardTo;
		
		[Tooltip("The events to forward.")]
		public FsmEvent[] eventsToForward;

		[Tooltip("Should this action eat the events or pass them on.")]
		public bool eatEvents;

		public override void Reset()
		{
			forwardTo = new FsmEventTarget{ target = FsmEventTarget.EventTarget.BroadcastAll};
			eventsToForward = null;
			eatEvents = true;
		}

		public override bool Event(FsmEvent fsmEvent)
		{
			if (eventsToForward != null)
			{
				foreach (var otherEvent in eventsToForward)
				{
					if (otherEvent == fsmEvent)
					{
						Fsm.Event(forwardTo, fsmEvent);

						// Returns on the first match, so a duplicate entry in the array never
						// forwards the same event twice.
						return eatEvents;
					}
				}
			}

			return false;
		}
	}
}
