// Stand-in for PlayMaker (HutongGames.PlayMaker): state machines that run their states' actions, the
// FSM variables and events, and the attributes the actions carry. The host builds the states.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker {
    public class FsmEvent {
        static readonly Dictionary<string, FsmEvent> events = new Dictionary<string, FsmEvent>();
        public string Name;
        public static FsmEvent Finished { get { return GetFsmEvent("FINISHED"); } }

        /// <summary>One event a name, so that events compare by reference.</summary>
        public static FsmEvent GetFsmEvent(string name) {
            if (!events.TryGetValue(name, out var e)) events[name] = e = new FsmEvent { Name = name };
            return e;
        }
    }

    public class FsmEventTarget {
        public enum EventTarget { Self, BroadcastAll }
        public EventTarget target;
    }

    /// <summary>A variable: IsNone when one is asked for (UseVariable) and none is bound (Name).</summary>
    public class NamedVariable<T> {
        public T Value;
        public bool UseVariable;
        public string Name;
        public bool IsNone { get { return UseVariable && string.IsNullOrEmpty(Name); } }
    }

    public class FsmString : NamedVariable<string> { public static implicit operator FsmString(string v) { return new FsmString { Value = v }; } }
    public class FsmBool : NamedVariable<bool> { public static implicit operator FsmBool(bool v) { return new FsmBool { Value = v }; } }
    public class FsmInt : NamedVariable<int> { public static implicit operator FsmInt(int v) { return new FsmInt { Value = v }; } }
    public class FsmFloat : NamedVariable<float> { public static implicit operator FsmFloat(float v) { return new FsmFloat { Value = v }; } }
    public class FsmColor : NamedVariable<Color> { public static implicit operator FsmColor(Color v) { return new FsmColor { Value = v }; } }
    public class FsmGameObject : NamedVariable<GameObject> { public static implicit operator FsmGameObject(GameObject v) { return new FsmGameObject { Value = v }; } }

    /// <summary>The owner, or GameObject when one is given.</summary>
    public class FsmOwnerDefault {
        public GameObject GameObject;
    }

    public class FsmStateAction {
        public Fsm Fsm;
        internal bool finished;
        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void OnUpdate() { }
        public virtual bool Event(FsmEvent fsmEvent) { return false; }
        public void Finish() { finished = true; }
    }

    public class FsmState {
        public string Name;
        public List<FsmStateAction> Actions = new List<FsmStateAction>();
        /// <summary>Event name to the next state's name.</summary>
        public Dictionary<string, string> Transitions = new Dictionary<string, string>();
    }

    public class Fsm {
        public string Name;
        public PlayMakerFSM Owner;
        public List<FsmState> States = new List<FsmState>();
        public Dictionary<string, string> GlobalTransitions = new Dictionary<string, string>();
        public FsmState ActiveState;
        public bool Finished;

        public string ActiveStateName { get { return Finished ? "(stopped)" : ActiveState?.Name; } }

        /// <summary>
        /// Enters the first state in the list; PlayMaker itself enters the state named as the FSM's
        /// start state, so here the order of States decides where an FSM begins.
        /// </summary>
        internal void Start() { enter(States[0]); }

        void enter(FsmState state) {
            Debug.Log("FSM " + Name + ": " + (ActiveState?.Name ?? "start") + " -> " + state.Name);
            ActiveState = state;
            foreach (var action in state.Actions) {
                action.Fsm = this;
                action.finished = false;
                action.OnEnter();
                if (ActiveState != state) return;
            }
            finishCheck(state);
        }

        void finishCheck(FsmState state) {
            if (!Finished && ActiveState == state && state.Actions.All(a => a.finished)) Event(FsmEvent.Finished);
        }

        internal void Update() {
            var state = ActiveState;
            if (Finished || state == null) return;
            foreach (var action in state.Actions.Where(a => !a.finished).ToArray()) {
                action.OnUpdate();
                if (ActiveState != state) return;
            }
            finishCheck(state);
        }

        /// <summary>The active state's actions see the event first; one that returns true eats it.
        /// Otherwise the state's transition, or a global one, is taken.</summary>
        public void Event(FsmEvent fsmEvent) {
            if (Finished || ActiveState == null || !Owner.enabled || !Owner.gameObject.activeInHierarchy) return;
            var state = ActiveState;
            foreach (var action in state.Actions.Where(a => !a.finished).ToArray()) {
                if (action.Event(fsmEvent) || ActiveState != state) return;
            }
            if (state.Transitions.TryGetValue(fsmEvent.Name, out var next) || GlobalTransitions.TryGetValue(fsmEvent.Name, out next)) {
                foreach (var action in state.Actions) action.OnExit();
                enter(States.First(s => s.Name == next));
            }
        }

        static IEnumerable<Fsm> running { get { return Engine.scene.SelectMany(o => o.GetComponents<PlayMakerFSM>()).Select(f => f.Fsm).ToArray(); } }

        /// <summary>BroadcastAll goes to every running FSM but this one.</summary>
        public void Event(FsmEventTarget eventTarget, FsmEvent fsmEvent) {
            if (eventTarget.target == FsmEventTarget.EventTarget.Self) Event(fsmEvent);
            else foreach (var fsm in running.Where(f => f != this)) fsm.Event(fsmEvent);
        }

        public void BroadcastEvent(string fsmEventName, bool excludeSelf) {
            foreach (var fsm in running.Where(f => !excludeSelf || f != this)) fsm.Event(FsmEvent.GetFsmEvent(fsmEventName));
        }

        public void BroadcastEventToGameObject(GameObject go, string fsmEventName, bool sendToChildren, bool excludeSelf) {
            foreach (var fsm in go.GetComponents<PlayMakerFSM>().Select(f => f.Fsm).Where(f => !excludeSelf || f != this)) fsm.Event(FsmEvent.GetFsmEvent(fsmEventName));
            if (sendToChildren) {
                foreach (Transform child in go.transform) BroadcastEventToGameObject(child.gameObject, fsmEventName, true, excludeSelf);
            }
        }

        public void Stop() {
            foreach (var action in ActiveState?.Actions ?? new List<FsmStateAction>()) action.OnExit();
            Finished = true;
            Debug.Log("FSM " + Name + ": stopped");
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault) {
            return ownerDefault?.GameObject ?? Owner.gameObject;
        }
    }

    /// <summary>
    /// These attributes ignore their arguments and hold nothing; in PlayMaker they describe actions
    /// to its editor.
    /// </summary>
    public enum ActionCategory { StateMachine }
    public class ActionCategoryAttribute : Attribute {
        public ActionCategoryAttribute(string category) { }
        public ActionCategoryAttribute(ActionCategory category) { }
    }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string text) { } }
    public class NoteAttribute : Attribute { public NoteAttribute(string text) { } }
    public class RequiredFieldAttribute : Attribute { }
    public class CheckForComponentAttribute : Attribute { public CheckForComponentAttribute(Type type) { } }
    public enum UIHint { Variable }
    public class UIHintAttribute : Attribute { public UIHintAttribute(UIHint hint) { } }
    public class CompoundArrayAttribute : Attribute { public CompoundArrayAttribute(string name, string first, string second) { } }
}

/// <summary>Runs its Fsm while enabled: the first state on Start, the unfinished actions each frame.</summary>
public class PlayMakerFSM : MonoBehaviour {
    public string FsmName;
    public HutongGames.PlayMaker.Fsm Fsm = new HutongGames.PlayMaker.Fsm();

    void Awake() {
        Fsm.Owner = this;
        Fsm.Name = FsmName;
    }

    void Start() { Fsm.Start(); }

    void Update() { Fsm.Update(); }
}
