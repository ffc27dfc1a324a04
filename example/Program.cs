// The start: plays Unity's part. It builds the scene that the scripts expect (each object named like
// the field that points at it), runs the frames, and turns typed commands into the user's taps.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// Printed by Do for any first word it doesn't match, so help, an empty line and a typo all
    /// show it.
    /// </summary>
    const string help = @"commands, each followed by a few frames:
  tap OBJECT METHOD        a button: sends METHOD to OBJECT (tap bar_container[2] showEdit: the 2nd bar)
  open OBJECT / close OBJECT   a button that shows or hides OBJECT
  type OBJECT TEXT         types into an input field
  toggle OBJECT on|off     sets a toggle
  turn portrait|landscape  turns the device
  camera FILE|none         the picture the camera hands back; video FILE|none and gallery FILE|none the same
  event FSMNAME EVENT      sends an event to an FSM (FSM: the cat's, receiver: the second one)
  wait SECONDS             runs the frames of that span
  show                     what the screen holds
  quit";

    /// <summary>
    /// Root of the whole UI: Build keeps it inactive while it wires the fields and switches it on
    /// last, and show walks the tree from it.
    /// </summary>
    public static GameObject canvas;

    /// <summary>Arguments: the data folder (default ./data) and the screen's dpi (default 160).</summary>
    public static void Main(string[] args) {
        // A dpi that float.Parse can't read throws here, outside Do's error handling, and ends the
        // program.
        Build(args.Length > 0 ? args[0] : "data", args.Length > 1 ? float.Parse(args[1]) : 160);
        // Runs half a second of frames before the first prompt, so the scene's start-up frames are
        // done before any command.
        Engine.RunSeconds(0.5f);
        Console.WriteLine("Type help for the commands.");
        string line;
        // Stops at end of input, when ReadLine gives null, or when Do returns false for quit; Do
        // does all the work, so the body is empty.
        while ((line = Console.ReadLine()) != null && Do(line)) { }
        // Writes the PlayerPrefs out once more on exit; mr's flag setters already save on each
        // change.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A null parent leaves the object at the root; active false makes it start hidden, as the
    /// panels and the prefab root here do.
    /// </summary>
    static GameObject make(string name, GameObject parent, bool active = true) {
        var go = new GameObject(name);
        go.transform.SetParent(parent?.transform);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Returns the GameObject, not the new component, so calls nest:
    /// with&lt;A&gt;(with&lt;B&gt;(make(...))) puts B and then A on one object.
    /// </summary>
    static GameObject with<T>(GameObject go) where T : Component {
        go.AddComponent<T>();
        return go;
    }

    static GameObject text(string name, GameObject parent) { return with<Text>(make(name, parent)); }

    /// <summary>
    /// Reset runs before set, so the values written in the lambda override whatever defaults Reset
    /// writes.
    /// </summary>
    static T action<T>(Action<T> set) where T : FsmStateAction, new() {
        var a = new T();
        a.Reset();
        set(a);
        return a;
    }

    /// <summary>
    /// Every state goes back to idle on FINISHED unless finished is null; idle and the receiver's
    /// states pass null, so they stay put. Order matters: the FSM starts in the first state added.
    /// </summary>
    static void state(Fsm fsm, string name, FsmStateAction action = null, string finished = "idle") {
        var state = new FsmState { Name = name };
        if (action != null) state.Actions.Add(action);
        if (finished != null) state.Transitions["FINISHED"] = finished;
        fsm.States.Add(state);
    }

    /// <summary>The art is missing: a blank placeholder skeleton.</summary>
    static SkeletonData placeholder_skeleton() {
        var data = new SkeletonData();
        data.animations.Add(new Spine.Animation { Name = "idle", Duration = 1f });
        data.animations.Add(new Spine.Animation { Name = "blink", Duration = 0.4f });
        var wave = new Spine.Animation { Name = "wave", Duration = 1.2f };
        wave.events.Add((0.6f, new EventData { Name = "step", Int = 1, Float = 0.5f, String = "left" }));
        data.animations.Add(wave);
        data.slots["hat"] = new[] { "cap", "crown" };
        return data;
    }

    /// <summary>Builds the scene in a fresh engine world with its data in data_path; runs no frame.</summary>
    public static void Build(string data_path, float dpi = 160) {
        // Reset first, so a second Build starts from an empty world instead of adding to the old
        // scene.
        Engine.Reset();
        // GetFullPath resolves a relative folder, such as the default data, against the current
        // directory once, so later code sees an absolute path.
        Application.persistentDataPath = Path.GetFullPath(data_path);
        Directory.CreateDirectory(Application.persistentDataPath);
        Screen.dpi = dpi;
        Screen.orientation = ScreenOrientation.Portrait;
        Input.deviceOrientation = DeviceOrientation.Portrait;
        // No camera, video or gallery file until a command names one, so a picture taken before
        // that gives null.
        NativeCamera.picture = NativeCamera.video = NativeGallery.image = null;

        // Templates live under this inactive root: the sound prefabs, which mr instantiates to
        // play, and the two list bar prefabs.
        var prefabs = make("prefabs", null, false);
        canvas = make("canvas", null, false);

        var sounds = make("se", canvas).AddComponent<se>();
        GameObject sound(string name) { return with<AudioSource>(make(name, prefabs)); }
        sounds.se_menu_show = sound("se_menu_show");
        sounds.se_btn_negative = sound("se_btn_negative");
        sounds.se_menu_negative = sound("se_menu_negative");
        sounds.se_special_button = sound("se_special_button");
        sounds.se_lock_fail = sound("se_lock_fail");

        var m = make("mr", canvas).AddComponent<mr>();
        make("orientationManager", canvas).AddComponent<orientationManager>();
        make("dataService", canvas).AddComponent<dataService>();
        var gap = make("banner_gap", canvas).AddComponent<bannerGape>();
        gap.parent = canvas;
        gap.set_size = true;

        // The main panel with the cat.
        var panel = m.lisping_cat_panel = make("lisping_cat_panel", canvas, false);
        var cat = m.lisping_cat = make("lisping_cat", panel);
        cat.AddComponent<SkeletonAnimation>().skeletonData = placeholder_skeleton();
        var random = cat.AddComponent<SpineRandomAnimation>();
        random.animations = new[] { "idle", "blink", "wave" };
        random.allowRepeating = false;
        var slot = cat.AddComponent<SpineSlotProperties>();
        slot.slotName = "hat";
        slot.slotColor = new Color(1f, 0.5f, 0.5f, 1f);
        // The child bone that the bone state's action targets through FsmOwnerDefault.
        var bone = with<SkeletonUtilityBone>(make("bone", cat));
        var sequence_cat = make("sequence_cat", panel);
        sequence_cat.AddComponent<SkeletonAnimation>().skeletonData = placeholder_skeleton();
        sequence_cat.AddComponent<SpineSequenceAnimation>().animations = new[] { "idle", "blink", "wave" };

        // The cat's FSM: each of the project's actions in a state that its event reaches.
        var cat_fsm = cat.AddComponent<PlayMakerFSM>();
        cat_fsm.FsmName = "FSM";
        var fsm = cat_fsm.Fsm;
        FsmEvent e(string name) { return FsmEvent.GetFsmEvent(name); }
        // Added first, so Fsm.Start enters it, and with no FINISHED transition it waits for an
        // event.
        state(fsm, "idle", null, null);
        state(fsm, "broadcast", action<BroadcastEvent>(a => { a.broadcastEvent = "PING"; a.gameObject = new FsmGameObject(); a.excludeSelf = true; }));
        // The receiver below is a child of panel and moves to got_ping on PING, so its state shows
        // whether this broadcast reached it.
        state(fsm, "broadcast_to", action<BroadcastEvent>(a => { a.broadcastEvent = "PING"; a.gameObject = panel; a.sendToChildren = true; a.excludeSelf = true; }));
        state(fsm, "finish", action<FinishFSM>(a => { }));
        state(fsm, "forward_all", action<ForwardAllEvents>(a => a.exceptThese = new[] { FsmEvent.Finished, e("IDLE") }));
        state(fsm, "forward", action<ForwardEvent>(a => a.eventsToForward = new[] { e("PING"), e("BONE") }));
        state(fsm, "spine_event", action<SpineEventAction>(a => {
            a.animationName = new FsmString();
            a.eventName = new FsmString();
            a.events = new System.Collections.Generic.List<SpineEventAction.AnimEvent> { new SpineEventAction.AnimEvent { Key = "step", Value = e("STEP") } };
        }));
        state(fsm, "spine_condition", action<SpineEventConditionAction>(a => { a.eventName = "step"; a.conditionEvent = e("STEP"); }));
        // No actions, so on entry finishCheck finds all of none finished, fires FINISHED, and it
        // passes straight back to idle within the same event.
        state(fsm, "stepped");
        state(fsm, "bone", action<SpineSkeletonBoneAction>(a => {
            a.gameObject = new FsmOwnerDefault { GameObject = bone };
            a.setMode = true;
            a.mode = SkeletonUtilityBone.Mode.Override;
            a.position = true;
            a.rotation = false;
            a.overrideAlpha = 0.5f;
        }));
        state(fsm, "slot", action<SpineSlotAction>(a => { a.slotName = "hat"; a.attachmentName = "crown"; a.delay = 1f; }));
        // Each listed state gets a global event of its upper-cased name, so event FSM SLOT enters
        // slot from any state and event FSM IDLE returns; stepped is reached only by STEP.
        foreach (var name in new[] { "broadcast", "broadcast_to", "finish", "forward_all", "forward", "spine_event", "spine_condition", "bone", "slot", "idle" }) {
            fsm.GlobalTransitions[name.ToUpper()] = name;
        }
        fsm.GlobalTransitions["STEP"] = "stepped";
        // A second FSM on its own object, so events can be seen to arrive; its states have no
        // actions and no FINISHED transition, so it stays wherever an event puts it until IDLE.
        var receiver = make("fsm_receiver", panel).AddComponent<PlayMakerFSM>();
        receiver.FsmName = "receiver";
        state(receiver.Fsm, "idle", null, null);
        state(receiver.Fsm, "got_ping", null, null);
        state(receiver.Fsm, "got_hello", null, null);
        receiver.Fsm.GlobalTransitions["PING"] = "got_ping";
        receiver.Fsm.GlobalTransitions["HELLO"] = "got_hello";
        receiver.Fsm.GlobalTransitions["IDLE"] = "idle";

        var control = make("baseControl", panel).AddComponent<baseControl>();
        control.img = with<Image>(make("img", control.gameObject));
        // A 1x1 texture at 100 pixels per unit; show prints an image using it as photo 1x1.
        control.example_sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100);
        control.btnSurprise = make("btnSurprise", panel);
        var btn_edit = make("btn_edit", panel);
        var btn_list = make("btn_list", panel);

        var tutorial = make("mainTutorial", panel);
        tutorial.AddComponent<AudioSource>();
        var main_tutorial = tutorial.AddComponent<mainTutorial>();
        main_tutorial.tutorial_panel = make("tutorial_panel", tutorial);
        // The masks and arrows start hidden under the active tutorial panel.
        main_tutorial.focus_mask = make("focus_mask", main_tutorial.tutorial_panel, false);
        main_tutorial.main_mask = make("main_mask", main_tutorial.tutorial_panel, false);
        main_tutorial.arrow_1 = make("arrow_1", main_tutorial.tutorial_panel, false);
        main_tutorial.arrow_2 = make("arrow_2", main_tutorial.tutorial_panel, false);
        // The tutorial gets the same button objects that sit on the panel, not copies.
        main_tutorial.btn_edit = btn_edit;
        main_tutorial.btn_list = btn_list;

        // The favourites.
        var display = make("food_display_list", canvas, false).AddComponent<foodDisplayList>();
        display.canvas = canvas;
        display.scroll_bar = with<Scrollbar>(make("scroll_bar", display.gameObject));
        display.bar_container = make("bar_container", display.gameObject);
        display.btn_get_more = make("btn_get_more", display.bar_container);
        text("txt_get_more", display.btn_get_more);
        // The bar template under the inactive prefabs root; both lists take their template as a
        // GameObject in food_bar.
        var display_bar = make("food_display_bar", prefabs).AddComponent<foodDisplayRecord>();
        display.food_bar = display_bar.gameObject;
        display_bar.txt_food_name = text("txt_food_name", display_bar.gameObject);
        display_bar.txt_food_des = text("txt_food_des", display_bar.gameObject);
        display_bar.img_main = with<Image>(make("img_main", display_bar.gameObject));
        display_bar.img_no_img = make("img_no_img", display_bar.gameObject);

        // The edit list and its tutorial.
        var edit_object = m.food_edit_list = with<CanvasGroup>(make("food_edit_list", canvas, false));
        var edit = edit_object.AddComponent<foodEditList>();
        // A second object named bar_container: find prefers an active one, so tap bar_container[2]
        // reaches this list's bar only when this is the active one of the two.
        edit.bar_container = make("bar_container", edit_object);
        edit.scroll_bar = with<Scrollbar>(make("scroll_bar", edit_object));
        edit.btn_add = with<GraphicRaycaster>(with<Canvas>(make("btn_add", edit_object)));
        edit.dark_panel = make("dark_panel", edit_object, false);
        edit.hint_add = with<Canvas>(make("hint_add", edit.dark_panel, false));
        edit.hint_edit = with<Canvas>(make("hint_edit", edit.dark_panel, false));
        edit.stage_1 = make("stage_1", edit.dark_panel, false);
        edit.stage_2 = make("stage_2", edit.dark_panel, false);
        var edit_bar = make("food_edit_bar", prefabs).AddComponent<foodEditRecord>();
        // food_bar gets the prefab's GameObject back from the chained with calls, after Canvas and
        // then GraphicRaycaster are added.
        edit.food_bar = with<GraphicRaycaster>(with<Canvas>(edit_bar.gameObject));
        edit_bar.txt_food_name = text("txt_food_name", edit_bar.gameObject);
        edit_bar.des_panel = make("des_panel", edit_bar.gameObject);
        edit_bar.txt_food_des = text("txt_food_des", edit_bar.des_panel);

        // The editor.
        var add_object = m.add_food_panel = make("add_food_panel", canvas, false);
        var add = add_object.AddComponent<addFoodPanel>();
        add.txt_title = text("txt_title", add_object);
        add.input_food = with<InputField>(make("input_food", add_object));
        add.input_food_des = with<InputField>(make("input_food_des", add_object));
        add.check_treasure = with<Toggle>(make("check_treasure", add_object));
        add.check_rand = with<Toggle>(make("check_rand", add_object));
        add.scroll_bar = with<Scrollbar>(make("scroll_bar", add_object));
        add.temp_panel = make("temp_panel", add_object);
        add.right_panel = make("right_panel", add_object);
        add.img_container = make("img_container", add.temp_panel);
        add.txt_image_title = text("txt_image_title", add.img_container);
        add.img_food = with<Image>(make("img_food", add.img_container));
        add.img_none = make("img_none", add.img_container);
        add.page_container = make("page_container", add.temp_panel);
        add.txt_photo_count = text("txt_photo_count", add.page_container);
        add.photo_btn_container = make("photo_btn_container", add.temp_panel);
        // Another btn_add, this one on the editor; find resolves the shared name by which object
        // is active.
        add.btn_add = make("btn_add", add_object);
        add.btn_update = make("btn_update", add_object);
        add.btn_delete = make("btn_delete", add_object);

        // The large photo view and the food detail.
        var large = make("large_img_panel", canvas, false).AddComponent<largeImagePanel>();
        m.large_img_panel = large.gameObject;
        large.img_area = make("img_area", large.gameObject);
        large.img = with<AspectRatioFitter>(with<Image>(make("img", large.img_area)));
        large.img_none = make("img_none", large.gameObject);
        large.txt_count = text("txt_count", large.gameObject);

        var focus = make("focus_img_panel", canvas, false).AddComponent<focusImagePanel>();
        m.focus_img_panel = focus.gameObject;
        focus.txt_food_title = text("txt_food_title", focus.gameObject);
        focus.img_area = make("img_area", focus.gameObject);
        focus.img = with<AspectRatioFitter>(with<Image>(make("img", focus.img_area)));
        focus.img_none = make("img_none", focus.gameObject);
        focus.txt_count = text("txt_count", focus.gameObject);
        focus.vertical_container = make("vertical_container", focus.gameObject);
        focus.txt_des_vertical = text("txt_des_vertical", focus.vertical_container);
        focus.horizontal_container = make("horizontal_container", focus.gameObject);
        focus.txt_des_horizontal = text("txt_des_horizontal", focus.horizontal_container);
        // Three frames named frame_1 to frame_3, each with a child frame_top, paired in
        // frame_collection in that order.
        for (int i = 1; i <= 3; i++) {
            var frame = make("frame_" + i, focus.gameObject);
            focus.frame_collection.Add(new focusImagePanel.gameobjectSet { frame = frame, frame_top = make("frame_top", frame) });
        }

        // The message panels: yes is tap scene_confirm hideInfo, no is close scene_confirm.
        foreach (var name in new[] { "scene_info", "scene_confirm" }) {
            var info = with<Image>(make(name, canvas, false)).AddComponent<infoPanel>();
            info.txt_msg = text("txt_msg", info.gameObject);
        }
        // Looked up after the loop; the names are unique, so find returns these two even though
        // the canvas is still inactive.
        m.scene_info = find("scene_info");
        m.scene_confirm = find("scene_confirm");

        // Switched on only now, after every field above is set; Unity runs a component's Awake
        // when its object first becomes active.
        canvas.SetActive(true);
    }

    /// <summary>NAME: the active object of that name, else any; NAME[n]: its n-th child.</summary>
    public static GameObject find(string path) {
        var match = Regex.Match(path, @"^(.+)\[(\d+)\]$");
        var name = match.Success ? match.Groups[1].Value : path;
        // OrderByDescending is stable, so active objects come first and ties keep scene order; a
        // name that matches nothing throws, which Do prints as error: no object NAME.
        var go = Engine.scene.OrderByDescending(o => o.activeInHierarchy).FirstOrDefault(o => o.name == name) ?? throw new ArgumentException("no object " + name);
        return match.Success ? go.transform.GetChild(int.Parse(match.Groups[2].Value) - 1).gameObject : go;
    }

    /// <summary>Carries out one typed command; false on quit.</summary>
    public static bool Do(string line) {
        // Splits into at most three parts, so the last keeps its spaces: type input_food fried
        // rice gives input_food and fried rice. A missing word makes an index fail, which the
        // catch reports.
        var words = line.Trim().Split(' ', 3);
        // none clears the file; any other name becomes absolute against the current directory.
        string file() { return words[1] == "none" ? null : Path.GetFullPath(words[1]); }
        try {
            switch (words[0]) {
                // SendMessage calls METHOD on every component of the object, as a button's click
                // would.
                case "tap": find(words[1]).SendMessage(words[2]); break;
                case "open": find(words[1]).SetActive(true); break;
                case "close": find(words[1]).SetActive(false); break;
                // type with no text empties the field.
                case "type": find(words[1]).GetComponent<InputField>().text = words.Length > 2 ? words[2] : string.Empty; break;
                // Any word other than on turns the toggle off.
                case "toggle": find(words[1]).GetComponent<Toggle>().isOn = words[2] == "on"; break;
                case "turn":
                    // Any word but landscape means portrait; both the device and the screen turn,
                    // and orientationManager sees the device change on its next frame and calls
                    // its listeners.
                    bool landscape = words[1] == "landscape";
                    Input.deviceOrientation = landscape ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait;
                    Screen.orientation = landscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
                    break;
                case "camera": NativeCamera.picture = file(); break;
                case "video": NativeCamera.video = file(); break;
                case "gallery": NativeGallery.image = file(); break;
                case "event":
                    // First throws when no FSM has that name. Event names must match exactly,
                    // upper case as in Build, and Fsm.Event drops the event while its object is
                    // inactive or the FSM is disabled.
                    Engine.scene.SelectMany(o => o.GetComponents<PlayMakerFSM>()).First(f => f.FsmName == words[1]).Fsm.Event(FsmEvent.GetFsmEvent(words[2]));
                    break;
                case "wait": Engine.RunSeconds(float.Parse(words[1])); break;
                // Starts at depth 0, so canvas itself is not printed and its children print
                // unindented.
                case "show": show(canvas, 0); break;
                case "quit": return false;
                default: Console.WriteLine(help); break;
            }
        }
        catch (Exception ex) {
            Console.WriteLine("error: " + ex.Message);
        }
        // Three frames after each command, quit excepted, let the scripts react before the next
        // line is read.
        Engine.RunFrames(3);
        return true;
    }

    /// <summary>Prints the active objects with what each holds, indented by depth.</summary>
    static void show(GameObject go, int depth) {
        if (!go.activeInHierarchy) return;
        var parts = new System.Collections.Generic.List<string>();
        // Empty texts are left out; input fields print in brackets even when empty.
        if (go.GetComponent<Text>() is Text text && !string.IsNullOrEmpty(text.text)) parts.Add("\"" + text.text + "\"");
        if (go.GetComponent<InputField>() is InputField input) parts.Add("[" + input.text + "]");
        if (go.GetComponent<Toggle>() is Toggle toggle) parts.Add(toggle.isOn ? "on" : "off");
        if (go.GetComponent<Image>() is Image image) {
            // overrideSprite wins over sprite, as in Unity's Image; the size printed is the
            // texture's in pixels.
            if ((image.overrideSprite ?? image.sprite) is Sprite sprite) parts.Add("photo " + sprite.texture.width + "x" + sprite.texture.height);
            if (!image.enabled) parts.Add("image off");
        }
        // Only a nonzero sizeDelta is printed, so untouched objects stay short.
        var size = ((RectTransform)go.transform).sizeDelta;
        if (size.x != 0 || size.y != 0) parts.Add("size " + size);
        if (go.GetComponent<AspectRatioFitter>() is AspectRatioFitter fitter) parts.Add("aspect " + fitter.aspectRatio);
        // valid must be true before state and skeleton are read; only track 0 is shown.
        if (go.GetComponent<SkeletonAnimation>() is SkeletonAnimation skeleton && skeleton.valid) {
            parts.Add("animation " + skeleton.state.GetCurrent(0));
            // Every slot with its attachment or (none) and its color; the cat's hat shows the
            // color set in Build.
            foreach (var s in skeleton.skeleton.slots) parts.Add("slot " + s.Name + " " + (s.Attachment ?? "(none)") + " " + new Color(s.r, s.g, s.b, s.a));
        }
        if (go.GetComponent<SkeletonUtilityBone>() is SkeletonUtilityBone bone) parts.Add("bone " + bone.mode + " position " + bone.position + " rotation " + bone.rotation + " alpha " + bone.overrideAlpha);
        foreach (var fsm in go.GetComponents<PlayMakerFSM>()) {
            parts.Add("FSM " + fsm.FsmName + ": " + fsm.Fsm.ActiveStateName + (fsm.enabled ? "" : " (off)"));
            // What a SpineEventAction in the active state has stored in its two strings; an FSM
            // with no active state adds nothing.
            foreach (var a in fsm.Fsm.ActiveState?.Actions.OfType<SpineEventAction>() ?? Enumerable.Empty<SpineEventAction>()) parts.Add("stored " + a.animationName.Value + " / " + a.eventName.Value);
        }
        // Depth 1 prints with no indent, depth 2 with two spaces, and so on.
        if (depth > 0) Console.WriteLine(new string(' ', depth * 2 - 2) + go.name + (parts.Count > 0 ? ": " + string.Join(", ", parts) : ""));
        foreach (Transform child in go.transform) show(child.gameObject, depth + 1);
    }
}
