/*
 * Checks the cat's Spine animation components and the PlayMaker actions in its FSM, each time on a
 * freshly started scene. Helpers read the active state names of the cat's FSM and of the receiver
 * FSM, and fetch the first action of a given type from a named state. A test can therefore change
 * an action's fields before sending events by name through Host.run. started records each
 * animation start on a skeleton while game time runs.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Spine.Unity;
using UnityEngine;
using Xunit;

/// <summary>The cat: its Spine components and the project's PlayMaker actions in its FSM.</summary>
public class CatTests {
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own start on a new data
    /// folder.
    /// </summary>
    public CatTests() { Host.start(); }

    static SkeletonAnimation skeleton(string name = "lisping_cat") { return Host.get<SkeletonAnimation>(name); }
    static Spine.Slot hat { get { return skeleton().skeleton.FindSlot("hat"); } }
    static string cat { get { return mr.getFsm(mr.scene.lisping_cat, "FSM").Fsm.ActiveStateName; } }
    static string receiver { get { return mr.getFsm(Host.find("fsm_receiver"), "receiver").Fsm.ActiveStateName; } }
    /// <summary>
    /// Looks up the state by name and takes its first action of type T; First throws if either is
    /// missing.
    /// </summary>
    static T action<T>(string state) { return mr.getFsm(mr.scene.lisping_cat, "FSM").Fsm.States.First(s => s.Name == state).Actions.OfType<T>().First(); }

    static List<string> started(string name, float seconds) {
        var names = new List<string>();
        // The handler is never removed, so a second call in one test leaves the earlier list still
        // growing; each returned list holds starts from its own call onward.
        skeleton(name).state.Start += e => names.Add(e.Animation.Name);
        Engine.RunSeconds(seconds);
        return names;
    }

    [Fact]
    public void Random_animation_keeps_track_0_going_without_repeats() {
        var names = started("lisping_cat", 8);
        Assert.True(names.Count > 5);
        Assert.All(names, n => Assert.Contains(n, new[] { "idle", "blink", "wave" }));
        // Zip pairs each name with the next: idle, blink, idle gives (idle, blink) and (blink,
        // idle), and no pair may match.
        Assert.DoesNotContain(names.Zip(names.Skip(1)), pair => pair.First == pair.Second);
    }

    [Fact]
    public void Random_animation_picks_the_same_one_again_when_repeats_are_allowed_or_there_is_no_other() {
        var random = Host.get<SpineRandomAnimation>("lisping_cat");
        random.animations = new[] { "blink" };
        random.allowRepeating = true;
        var names = started("lisping_cat", 3);
        Assert.True(names.Count > 3);
        Assert.All(names.Skip(1), n => Assert.Equal("blink", n));
        random.allowRepeating = false;
        // With one name and repeats off, the same animation must still be picked again, more than
        // three times in 3 s.
        Assert.True(started("lisping_cat", 3).Count > 3);
    }

    [Fact]
    public void Sequence_animation_plays_in_order_and_round_again() {
        var order = new[] { "idle", "blink", "wave" };
        var names = started("sequence_cat", 6);
        Assert.True(names.Count > 4);
        // The successor is order[(index + 1) % 3]: after wave (index 2) comes (2 + 1) % 3 = 0,
        // idle.
        Assert.All(names.Zip(names.Skip(1)), pair => Assert.Equal(order[(System.Array.IndexOf(order, pair.First) + 1) % 3], pair.Second));
        Host.get<SpineSequenceAnimation>("sequence_cat").loop = false;
        names = started("sequence_cat", 6);
        // With loop off, at most one round plays, ending on wave.
        Assert.True(names.Count <= 3 && names.Last() == "wave");
    }

    [Fact]
    public void Slot_properties_colour_the_slot_and_clear_its_attachment_at_start() {
        Assert.Null(hat.Attachment);
        Assert.Equal((1f, 0.5f, 0.5f, 1f), (hat.r, hat.g, hat.b, hat.a));
        // The same slot on sequence_cat keeps "cap", so the cleared attachment and colour belong
        // to lisping_cat only.
        Assert.Equal("cap", skeleton("sequence_cat").skeleton.FindSlot("hat").Attachment);
    }

    [Fact]
    public void Broadcast_event_reaches_the_other_fsms() {
        Host.run("event FSM BROADCAST");
        Assert.Equal(("idle", "got_ping"), (cat, receiver));
    }

    [Fact]
    public void Broadcast_event_to_an_object_reaches_children_only_when_asked_and_an_empty_name_sends_nothing() {
        action<BroadcastEvent>("broadcast_to").sendToChildren = false;
        // With sendToChildren off the receiver stays idle, and with it on the receiver gets the
        // ping.
        Host.run("event FSM BROADCAST_TO");
        Assert.Equal("idle", receiver);
        action<BroadcastEvent>("broadcast_to").sendToChildren = true;
        Host.run("event FSM BROADCAST_TO");
        Assert.Equal("got_ping", receiver);
        var broadcast = action<BroadcastEvent>("broadcast");
        broadcast.broadcastEvent = "";
        // The receiver is reset to idle first, so an unchanged state shows that the empty event
        // name reached no one.
        Host.run("event receiver IDLE", "event FSM BROADCAST");
        Assert.Equal(("idle", "idle"), (cat, receiver));
        broadcast.broadcastEvent = "SLOT";
        // With excludeSelf off, the sending FSM gets SLOT itself and moves to slot.
        broadcast.excludeSelf = false;
        Host.run("event FSM BROADCAST");
        Assert.Equal("slot", cat);
    }

    [Fact]
    public void Finish_fsm_stops_it() {
        // IDLE after FINISH must not restart the FSM; its state name stays "(stopped)".
        Host.run("event FSM FINISH", "event FSM IDLE");
        Assert.Equal("(stopped)", cat);
    }

    [Fact]
    public void Forward_all_events_forwards_and_eats_all_but_the_listed() {
        // HELLO goes on to the receiver, and SLOT is eaten, so the cat stays in forward_all.
        Host.run("event FSM FORWARD_ALL", "event FSM HELLO", "event FSM SLOT");
        Assert.Equal(("forward_all", "got_hello"), (cat, receiver));
        // IDLE is not eaten, so the cat leaves while the receiver keeps got_hello.
        Host.run("event FSM IDLE");
        Assert.Equal(("idle", "got_hello"), (cat, receiver));
    }

    [Fact]
    public void Forward_all_events_passes_what_it_forwards_when_not_eating() {
        action<ForwardAllEvents>("forward_all").eatEvents = false;
        // Not eating: PING reaches the receiver, and SLOT still moves the cat to slot.
        Host.run("event FSM FORWARD_ALL", "event FSM PING", "event FSM SLOT");
        Assert.Equal(("slot", "got_ping"), (cat, receiver));
    }

    [Fact]
    public void Forward_event_forwards_only_the_listed() {
        Host.run("event FSM FORWARD", "event FSM HELLO", "event FSM PING", "event FSM BONE");
        Assert.Equal(("forward", "got_ping"), (cat, receiver));
        Host.run("event FSM SLOT");
        // After HELLO, PING and BONE the cat is still in forward, and SLOT then moves it to slot.
        Assert.Equal("slot", cat);
    }

    [Fact]
    public void Spine_event_action_stores_the_names_and_sends_the_keyed_event() {
        var listen = action<SpineEventAction>("spine_event");
        Host.run("event FSM SPINE_EVENT");
        skeleton().state.SetAnimation(0, "wave", false);
        // Starting wave records the animation name and "Animation Start" at once.
        Assert.Equal(("wave", "Animation Start"), (listen.animationName.Value, listen.eventName.Value));
        Engine.RunSeconds(0.7f);
        // Within 0.7 s of wave, the event keyed "step" is recorded and moves the cat to idle.
        Assert.Equal("step", listen.eventName.Value);
        Assert.Equal("idle", cat);
        listen.Reset();
        Host.run("event FSM SPINE_EVENT");
        skeleton().state.SetAnimation(0, "wave", false);
        // After Reset, the action must still run through wave without printing an error.
        Assert.DoesNotContain("error", Host.run("wait 0.7"));
    }

    [Fact]
    public void Spine_event_action_sends_the_complete_event_and_stops_listening_on_exit() {
        var listen = action<SpineEventAction>("spine_event");
        listen.animationComplete = FsmEvent.GetFsmEvent("IDLE");
        Host.run("event FSM SPINE_EVENT");
        skeleton().state.SetAnimation(0, "blink", false);
        Engine.RunSeconds(0.5f);
        Assert.Equal(("idle", "Animation Complete"), (cat, listen.eventName.Value));
        Engine.RunSeconds(1);
        // A second later the name is unchanged, so the action stopped listening when the state
        // exited.
        Assert.Equal("Animation Complete", listen.eventName.Value);
    }

    [Fact]
    public void Spine_event_condition_sends_its_event_when_the_filter_matches() {
        Host.run("event FSM SPINE_CONDITION");
        skeleton().state.SetAnimation(0, "wave", false);
        Engine.RunSeconds(0.3f);
        Assert.Equal("spine_condition", cat);
        Engine.RunSeconds(0.4f);
        // The matching event puts the cat in spine_condition by 0.3 s and back in idle by 0.7 s.
        Assert.Equal("idle", cat);
    }

    static void condition(string animation) {
        Host.run("event FSM SPINE_CONDITION");
        skeleton().state.SetAnimation(0, animation, false);
        // 0.7 s covers the wave event the tests wait for.
        Engine.RunSeconds(0.7f);
    }

    [Fact]
    public void Spine_event_condition_filters_on_values_animation_kind_and_loop_count() {
        var filter = action<SpineEventConditionAction>("spine_condition");
        // A variable with value 2 does not match wave's event, so the cat stays; 1 matches and
        // sends it to idle.
        filter.eventInt = new FsmInt { UseVariable = true, Name = "n", Value = 2 };
        condition("wave");
        Assert.Equal("spine_condition", cat);
        filter.eventInt.Value = 1;
        condition("wave");
        Assert.Equal("idle", cat);
        filter.eventName = "Animation Start";
        // Filtering on start events of blink ignores wave and matches blink.
        filter.animationName = "blink";
        condition("wave");
        Assert.Equal("spine_condition", cat);
        condition("blink");
        Assert.Equal("idle", cat);
        filter.eventName = "Animation Complete";
        // Naming loopCount "loops" stops the complete event from matching, and a null name lets it
        // match.
        filter.loopCount.Name = "loops";
        condition("blink");
        Assert.Equal("spine_condition", cat);
        filter.loopCount.Name = null;
        condition("blink");
        Assert.Equal("idle", cat);
    }

    [Fact]
    public void Bone_action_copies_the_set_values_and_leaves_none_alone() {
        var bone = Host.get<SkeletonUtilityBone>("bone");
        bone.scale = true;
        Host.run("event FSM BONE");
        // The action sets Override mode, position on, rotation off and alpha 0.5, while scale
        // keeps the true set above.
        Assert.Equal((SkeletonUtilityBone.Mode.Override, true, false, true, 0.5f), (bone.mode, bone.position, bone.rotation, bone.scale, bone.overrideAlpha));
        Assert.Equal("idle", cat);
        bone.mode = SkeletonUtilityBone.Mode.Follow;
        // With setMode off, the mode set by hand must survive the action.
        action<SpineSkeletonBoneAction>("bone").setMode = false;
        Host.run("event FSM BONE");
        Assert.Equal(SkeletonUtilityBone.Mode.Follow, bone.mode);
    }

    [Fact]
    public void Slot_action_sets_the_attachment_after_its_delay() {
        Host.run("event FSM SLOT");
        // The attachment is still empty right after the event; after 1 s it is "crown" and the cat
        // is back in idle.
        Assert.Null(hat.Attachment);
        Engine.RunSeconds(1);
        Assert.Equal(("crown", "idle"), (hat.Attachment, cat));
    }

    [Fact]
    public void Slot_action_without_delay_acts_at_once_clears_when_disabled_and_colours() {
        var slot_action = action<SpineSlotAction>("slot");
        // A variable delay with no name counts as no delay, so the attachment changes at once.
        slot_action.delay = new FsmFloat { UseVariable = true };
        Host.run("event FSM SLOT");
        Assert.Equal("crown", hat.Attachment);
        slot_action.enabled = false;
        Host.run("event FSM SLOT");
        // Disabling the action makes it clear the attachment instead.
        Assert.Null(hat.Attachment);
        slot_action.command = SpineSlotAction.CommandEnum.color;
        slot_action.color = new Color(0, 1, 0, 1);
        // The colour command sets the slot's r, g and b.
        Host.run("event FSM SLOT");
        Assert.Equal((0f, 1f, 0f), (hat.r, hat.g, hat.b));
    }
}
