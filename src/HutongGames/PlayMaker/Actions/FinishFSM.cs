/*
 * Stops the whole owning state machine the moment the state holding this action is entered, rather
 * than only ending this action, so no Finish call is made.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[NoteAttribute("Stop this FSM. If this FSM was launched by a Run FSM action, it will trigger a Finish event in that state.")]
	[Tooltip("Stop this FSM. If this FSM was launched by a Run FSM action, it will trigger a Finish event in that state.")]
	public class FinishFSM : FsmStateAction
	{
        public override void OnEnter()
        {
            Fsm.Stop();
        }
    }
}
