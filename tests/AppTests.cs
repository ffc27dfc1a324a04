/*
 * End-to-end tests that drive the whole app through Host. Each test starts a scene, then runs
 * typed commands such as open, close, tap object method, type, toggle, camera, gallery, turn and
 * wait, and checks UI texts, active panels and rows read back from dataService.db. Most foods are
 * written straight into the database with Host.food instead of being added through the editor. A
 * restart is imitated by calling Host.start again with Host.dir, so the same data folder is
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AppTests {
    /// <summary>
    /// Counts the rows on every read, so each use sees the database as it is at that moment.
    /// </summary>
    static int foods { get { return dataService.db.Table<mr.MRFood>().Count(); } }
    /// <summary>
    /// First throws if no food has that name, so a missing row fails the test at this call.
    /// </summary>
    static mr.MRFood stored(string name) { return dataService.db.Table<mr.MRFood>().ToList().First(f => f.food_name == name); }
    /// <summary>
    /// Heights identify the photos: Host.food makes photo i 2 + i pixels tall, and the camera photo
    /// is 2 tall.
    /// </summary>
    static int[] photo_heights(mr.MRFood food) { return mr.getFoodPhotos(food.id).Select(p => p.img_height).ToArray(); }

    /// <summary>The first child's text of each bar in the open list.</summary>
    static List<string> bars() {
        // Enumerating a Transform yields its direct children; the first child's Text of each bar
        // is read, in the order the children have.
        return Host.find("bar_container").transform.Cast<Transform>().Select(t => t.GetChild(0).GetComponent<Text>().text).ToList();
    }

    [Fact]
    public void First_start_seeds_the_foods_by_language_once_and_shows_the_main_panel() {
        Host.start();
        // The culture is invariant here, because Host.init sets it, so the English list is
        // expected, row for row and in file order.
        var english = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "food_list_en.txt"));
        Assert.True(File.Exists(Path.Combine(Host.dir, "lisping_cat")));
        Assert.Equal(english, dataService.db.Table<mr.MRFood>().ToList().Select(f => f.food_name));
        Assert.True(Host.find("lisping_cat_panel").activeSelf);
        Host.food("Apple pie");
        Host.start(folder: Host.dir);
        // One extra food and no second copy of the list shows that a restart on the same folder
        // does not seed again.
        Assert.Equal(english.Length + 1, foods);

        CultureInfo.CurrentCulture = new CultureInfo("zh-TW");
        try {
            Host.start();
            Assert.Equal(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "food_list_zh.txt")).First(), dataService.db.Table<mr.MRFood>().First().food_name);
        }
        finally {
            // Puts back the culture Host.init set, even when an assertion fails, so later tests do
            // not start under zh-TW.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }
    }

    [Fact]
    public void Main_tutorial_walks_through_its_messages_with_the_cat_off_then_on() {
        Host.start(tutorials_done: false);
        var fsm = mr.getFsm(mr.scene.lisping_cat, "FSM");
        Assert.False(fsm.enabled);
        Assert.False(Host.get<Image>("scene_info").enabled);
        var messages = new List<string>();
        // Four rounds: wait 0.2 s, read the message, then dismiss it. The test expects four
        // different messages before the tutorial ends.
        for (int i = 0; i < 4; i++) {
            Engine.RunSeconds(0.2f);
            messages.Add(Host.text("txt_msg"));
            Host.run("tap scene_info hideInfo");
        }
        Assert.Equal(4, messages.Distinct().Count());
        Assert.True(fsm.enabled);
        Assert.True(Host.get<Image>("scene_info").enabled && Host.get<Image>("scene_confirm").enabled);
        Assert.True(Host.get<AudioSource>("mainTutorial").isPlaying);
        Assert.False(Host.find("tutorial_panel").activeSelf);
        // A restart with the flags not forced still leaves the tutorial hidden and the FSM
        // enabled, so the finished tutorial is expected to be remembered.
        Host.start(tutorials_done: false, folder: Host.dir);
        Assert.False(Host.find("tutorial_panel").activeSelf);
        Assert.True(mr.getFsm(mr.scene.lisping_cat, "FSM").enabled);
    }

    [Fact]
    public void Main_tutorial_ignores_a_stage_out_of_turn() {
        Host.start(tutorials_done: false);
        var tutorial = Host.get<mainTutorial>("mainTutorial");
        // Stage 2 asked for before stage 1 must change nothing; stage 1 must then show its arrow.
        tutorial.runNextTutorial(2);
        Assert.False(Host.find("arrow_2").activeSelf);
        tutorial.runNextTutorial(1);
        Assert.True(Host.find("arrow_1").activeSelf);
    }

    [Fact]
    public void Edit_list_is_newest_first_and_its_tutorial_gates_adding_and_editing() {
        Host.start();
        // Clearing the flag after start makes the edit list open with its own tutorial.
        mr.is_tutorial_done = 0;
        Host.food("Apple pie");
        // The wait gives the list a second to build its bars before they are counted.
        Host.run("open food_edit_list", "wait 1");
        Assert.Equal(foods, bars().Count);
        Assert.Equal("Apple pie", bars()[0]);
        Assert.True(Host.find("stage_1").activeSelf);
        Assert.False(Host.get<GraphicRaycaster>("btn_add").enabled);
        // During stage 1, both the add tap and the edit tap must leave the editor closed.
        Host.run("tap food_edit_list showAddFood", "tap bar_container[1] showEdit");
        Assert.False(Host.find("add_food_panel").activeSelf);
        Host.run("tap food_edit_list btnTutorialEdit");
        Assert.True(Host.find("stage_2").activeSelf);
        // In stage 2 the edit hint is expected to be moved under the first bar.
        Assert.Equal(Host.find("bar_container[1]").transform, Host.find("hint_edit").transform.parent);
        Host.run("tap food_edit_list btnTutorialEnd", "tap food_edit_list showAddFood");
        Assert.Equal(1, mr.is_tutorial_done);
        Assert.False(Host.find("dark_panel").activeSelf);
        Assert.True(Host.find("add_food_panel").activeSelf);
    }

    [Fact]
    public void Add_a_food_with_a_photo_and_the_list_shows_it_on_closing() {
        Host.start();
        Host.run("open food_edit_list", "tap food_edit_list showAddFood");
        Assert.True(Host.get<Toggle>("check_treasure").isOn);
        Assert.False(Host.get<Toggle>("check_rand").isOn);
        Host.run("type input_food Apple pie", "camera " + Host.photo, "tap add_food_panel btnTakePicture", "tap add_food_panel addFood");
        Assert.Equal("Data successfully added!", Host.text("txt_msg"));
        var food = stored("Apple pie");
        Assert.True(food.is_treasure && !food.is_rand);
        var photo = Assert.Single(mr.getFoodPhotos(food.id));
        // photo.png is 4 x 2 pixels, and at four bytes a pixel it is stored as 4 × 2 × 4 = 32
        // bytes.
        Assert.Equal((4, 2, 32), (photo.img_width, photo.img_height, photo.food_img_byte.Length));
        // Dismissing the success message is expected to close the editor and refresh the list, so
        // the new food comes first.
        Host.run("tap scene_info hideInfo");
        Assert.False(Host.find("add_food_panel").activeSelf);
        Assert.Equal("Apple pie", bars()[0]);
    }

    [Fact]
    public void Adding_a_food_without_a_name_is_refused() {
        Host.start();
        int count = foods;
        Host.run("open food_edit_list", "tap food_edit_list showAddFood", "tap add_food_panel addFood");
        Assert.Equal("Please enter food name.", Host.text("txt_msg"));
        Host.run("tap scene_info hideInfo");
        Assert.Equal(count, foods);
        Assert.True(Host.find("add_food_panel").activeSelf);
    }

    [Fact]
    public void Editing_saves_the_fields_and_inserts_only_the_new_photos() {
        Host.start();
        var food = Host.food("Apple pie", photos: 1);
        Host.run("open food_edit_list", "tap bar_container[1] showEdit");
        Assert.Equal("Apple pie", Host.get<InputField>("input_food").text);
        // The count reads current / total; one stored photo gives "1 / 1".
        Assert.Equal("1 / 1", Host.text("txt_photo_count"));
        Host.run("type input_food_des Crisp", "toggle check_rand on", "camera " + Host.photo, "tap add_food_panel btnTakePicture", "tap add_food_panel updateFood", "tap scene_info hideInfo");
        var saved = dataService.db.Get<mr.MRFood>(food.id);
        Assert.Equal(("Crisp", true), (saved.food_description, saved.is_rand));
        // The stored photo (i = 0, height 2) plus the 4 x 2 camera photo give heights [2, 2]. A
        // third row would mean the old photo was inserted again.
        Assert.Equal(new[] { 2, 2 }, photo_heights(food));
        Assert.False(Host.find("add_food_panel").activeSelf);
    }

    [Fact]
    public void A_food_and_its_photos_are_deleted_only_after_yes() {
        Host.start();
        var food = Host.food("Apple pie", photos: 2);
        // Closing the confirm panel instead of answering must keep the food.
        Host.run("open food_edit_list", "tap bar_container[1] showEdit", "tap add_food_panel deleteFood", "close scene_confirm");
        Assert.NotNull(dataService.db.Find<mr.MRFood>(food.id));
        Host.run("tap add_food_panel deleteFood");
        Assert.Equal("Are you sure you want to delete this food?", Host.text("txt_msg"));
        // Yes on the confirm panel, then dismissing the message that follows.
        Host.run("tap scene_confirm hideInfo", "tap scene_info hideInfo");
        Assert.Null(dataService.db.Find<mr.MRFood>(food.id));
        Assert.Empty(photo_heights(food));
        Assert.NotEqual("Apple pie", bars()[0]);
    }

    [Fact]
    public void Editor_takes_photos_from_the_camera_and_the_gallery() {
        Host.start();
        Host.run("open food_edit_list", "tap food_edit_list showAddFood");
        // "- / -" is shown while the editor holds no photo.
        Assert.Equal("- / -", Host.text("txt_photo_count"));
        Host.run("camera " + Host.photo, "tap add_food_panel btnTakePicture", "gallery " + Host.photo, "tap add_food_panel btnPickPhotos");
        Assert.Equal("2 / 2", Host.text("txt_photo_count"));
        var size = ((RectTransform)Host.find("img_food").transform).sizeDelta;
        // The 4 x 2 photo shown 145 wide keeps its 2:1 shape: 145 / 2 = 72.5.
        Assert.Equal((145f, 72.5f), (size.x, size.y));
        Host.run("tap add_food_panel btnShowLargeImg");
        Assert.True(Host.find("large_img_panel").activeSelf);
    }

    [Fact]
    public void Editor_photos_wrap_around_skip_none_taken_and_refuse_a_sixth() {
        Host.start();
        // "camera none" makes the shot return nothing, and the count must stay empty.
        Host.run("open food_edit_list", "tap food_edit_list showAddFood", "camera none", "tap add_food_panel btnTakePicture");
        Assert.Equal("- / -", Host.text("txt_photo_count"));
        Host.run("camera " + Host.photo);
        for (int i = 0; i < 5; i++) Host.run("tap add_food_panel btnTakePicture");
        // After five shots the view is on photo 5, and next wraps it to 1.
        Host.run("tap add_food_panel btnNextImg");
        Assert.Equal("1 / 5", Host.text("txt_photo_count"));
        // Previous from 1 wraps to 5, and a sixth shot is refused: the count stays "5 / 5" and a
        // limit message appears.
        Host.run("tap add_food_panel btnPreviousImg", "tap add_food_panel btnTakePicture");
        Assert.Equal("5 / 5", Host.text("txt_photo_count"));
        Assert.StartsWith("照片數已達上限5", Host.text("txt_msg"));
    }

    [Fact]
    public void Large_view_removes_a_stored_photo_after_confirming_and_hands_back_its_index() {
        Host.start();
        var food = Host.food("Apple pie", photos: 3);
        // Previous from the first of three wraps to the third, which is 1 x 4, so the aspect ratio
        // is 1 / 4 = 0.25.
        Host.run("open food_edit_list", "tap bar_container[1] showEdit", "tap add_food_panel btnShowLargeImg", "tap large_img_panel btnPrevious");
        Assert.Equal("3 / 3", Host.text("txt_count"));
        Assert.Equal(0.25f, Host.get<AspectRatioFitter>("img").aspectRatio);
        Host.run("tap large_img_panel btnCheckRemovePhoto", "tap scene_confirm hideInfo");
        Assert.Equal("2 / 2", Host.text("txt_count"));
        // Removing the third photo (height 4) leaves heights 2 and 3 in the database.
        Assert.Equal(new[] { 2, 3 }, photo_heights(food));
        Host.run("tap large_img_panel btnClosePanel");
        Assert.False(Host.find("large_img_panel").activeSelf);
        // After the large view closes, the editor count is expected to match the two that remain.
        Assert.Equal("2 / 2", Host.text("txt_photo_count"));
    }

    [Fact]
    public void Favourites_load_five_at_a_time_newest_first_with_their_main_photo() {
        Host.start();
        Host.run("open food_display_list");
        // With no favourites the list holds a single message bar.
        Assert.Equal(new[] { "沒有最愛的食物。" }, bars());
        Host.run("close food_display_list");
        for (int i = 1; i <= 6; i++) Host.food("Food " + i);
        var photographed = Host.food("Food 7", photos: 2);
        Host.food("Not a favourite", treasure: false);
        Host.run("open food_display_list");
        // Seven favourites, with the non-favourite left out: the first page holds the five newest,
        // then a load-more bar.
        Assert.Equal(new[] { "Food 7", "Food 6", "Food 5", "Food 4", "Food 3", "載入更多..." }, bars());
        Assert.True(mr.getFoodPhotos(photographed.id)[0].is_main);
        var size = ((RectTransform)Host.find("img_main").transform).sizeDelta;
        // Photo 0 of Food 7 is 1 x 2 and marked main, and it is shown 45 x 90, which keeps 1:2.
        Assert.Equal((45f, 90f), (size.x, size.y));
        Host.run("tap food_display_list btnGetMore");
        // The second page adds Food 2 and Food 1 and a new load-more bar.
        Assert.Equal(new[] { "Food 2", "Food 1", "載入更多..." }, bars().Skip(5));
        Host.run("tap food_display_list btnGetMore");
        // A further load finds nothing, and the last bar becomes the end-of-list message.
        Assert.Equal(new[] { "Food 1", "所有的食物都列出了" }, bars().Skip(6));
    }

    [Fact]
    public void Food_detail_starts_on_the_main_photo_and_cycles_photos_and_frames() {
        Host.start();
        // main: 1 marks photo index 1, so the detail opens on "2 / 3".
        Host.food("Apple pie", photos: 3, main: 1);
        Host.run("open food_display_list", "tap bar_container[1] showDetail");
        Assert.Equal("Apple pie", Host.text("txt_food_title"));
        Assert.Equal("（尚未添加說明）", Host.text("txt_des_vertical"));
        Assert.Equal("2 / 3", Host.text("txt_count"));
        Host.run("tap focus_img_panel btnNext", "tap focus_img_panel btnNext");
        // Two steps from photo 2 go to 3 and then wrap to 1.
        Assert.Equal("1 / 3", Host.text("txt_count"));
        Host.run("tap focus_img_panel btnPrevious");
        Assert.Equal("3 / 3", Host.text("txt_count"));
        Assert.True(Host.find("frame_2").activeSelf && !Host.find("frame_1").activeSelf);
        Host.run("tap focus_img_panel btnNextFrame", "tap focus_img_panel btnNextFrame");
        // The frame starts at 2, and two steps go to 3 and then wrap to 1.
        Assert.True(Host.find("frame_1").activeSelf && !Host.find("frame_3").activeSelf);
        Host.run("tap focus_img_panel btnClosePanel");
        Assert.False(Host.find("focus_img_panel").activeSelf);
    }

    [Fact]
    public void A_detail_from_the_favourites_closes_past_a_closed_editor_with_fewer_photos() {
        Host.start();
        Host.food("One", photos: 1);
        Host.food("Two", photos: 2);
        // Newest first, bar 2 is "One", with one photo; its editor is opened and closed before the
        // favourites are used.
        Host.run("open food_edit_list", "tap bar_container[2] showEdit", "close add_food_panel", "close food_edit_list");
        // The detail for "Two" moves to its second photo, an index that "One" lacks, then closes.
        Host.run("open food_display_list", "tap bar_container[1] showDetail", "tap focus_img_panel btnNext", "tap focus_img_panel btnClosePanel");
        Assert.False(Host.find("focus_img_panel").activeSelf);
        Assert.Equal(new[] { "Two", "One" }, bars().Take(2));
    }

    [Fact]
    public void Turning_the_device_regroups_the_editor_and_switches_the_detail() {
        Host.start();
        Host.food("Apple pie", photos: 1);
        Host.run("open food_edit_list", "tap food_edit_list showAddFood", "turn landscape");
        // In landscape the photo buttons are expected to move under right_panel, and in portrait
        // the image container under temp_panel.
        Assert.Equal(Host.find("right_panel").transform, Host.find("photo_btn_container").transform.parent);
        Host.run("turn portrait");
        Assert.Equal(Host.find("temp_panel").transform, Host.find("img_container").transform.parent);
        Host.run("close add_food_panel", "close food_edit_list", "open food_display_list", "tap bar_container[1] showDetail", "turn landscape");
        Assert.True(Host.find("horizontal_container").activeSelf);
        Assert.False(Host.find("vertical_container").activeSelf);
        // The only photo is 1 x 2, so the landscape detail image uses 1 / 2 = 0.5.
        Assert.Equal(0.5f, Host.get<AspectRatioFitter>("img").aspectRatio);
    }

    [Fact]
    public async System.Threading.Tasks.Task A_new_surprise_link_shows_the_button_and_opens_after_confirming() {
        // The service listens on the port that Host.init put in http_proxy, so the app's request
        // reaches it.
        var service = webservice.start(Host.proxy_port, "https://example.org/today");
        try {
            Host.start();
            // Polls one frame at a time, up to 250 frames, until the button appears.
            for (int i = 0; i < 250 && !Host.find("btnSurprise").activeSelf; i++) Engine.RunFrames(1);
            Assert.Equal("https://example.org/today", mr.last_url);
            // The link is expected to open only after the confirm panel is answered yes.
            Assert.Contains("OpenURL: https://example.org/today", Host.run("tap baseControl btnShowUrl", "tap scene_confirm hideInfo"));
            Host.start(folder: Host.dir);
            Engine.RunFrames(100);
            // After a restart on the same folder the same link is not new, so the button stays
            // hidden.
            Assert.False(Host.find("btnSurprise").activeSelf);
        }
        finally {
            await service.StopAsync();
        }
    }

    [Fact]
    public void Without_a_link_the_surprise_button_plays_the_fail_sound_and_hides() {
        // No service is started on the proxy port here, and the test expects an empty link.
        Host.start();
        Engine.RunFrames(100);
        Assert.Equal("", mr.last_url);
        Host.find("btnSurprise").SetActive(true);
        Assert.Contains("sound: se_lock_fail(Clone)", Host.run("tap baseControl btnShowUrl"));
        Assert.False(Host.find("btnSurprise").activeSelf);
    }

    [Fact]
    public void Photo_check_buttons_list_the_photos_and_rebuild_the_first() {
        Host.start();
        var food = Host.food("Apple pie", photos: 1);
        // btnT1 is expected to print a line for each photo, with its food id.
        Assert.Contains("Photo food_id: " + food.id, Host.run("tap baseControl btnT1"));
        Host.run("tap baseControl btnT2");
        var image = Host.get<Image>("img");
        Assert.Equal(Host.get<baseControl>("baseControl").example_sprite, image.overrideSprite);
        Engine.RunSeconds(3);
        // btnT2 shows the example sprite first; after three seconds the sprite is rebuilt from the
        // stored 1 x 2 photo.
        Assert.Equal((1, 2), (image.overrideSprite.texture.width, image.overrideSprite.texture.height));
    }

    [Fact]
    public void Banner_gap_is_50dp_at_the_screen_dpi_divided_by_the_parent_scale() {
        // At 480 dpi, 50 dp is 50 × 480 / 160 = 150 px, and dividing by the parent scale of 2
        // gives 75.
        Program.Build(Directory.CreateTempSubdirectory("lisping_").FullName, 480);
        Program.canvas.transform.localScale = new Vector3(2, 2, 1);
        Engine.RunFrames(1);
        Assert.Equal(75f, ((RectTransform)Host.find("banner_gap").transform).sizeDelta.y);
    }

    [Fact]
    public void Messages_show_with_a_sound_and_send_their_callback_once() {
        Host.start();
        Host.run("open food_edit_list", "tap food_edit_list showAddFood");
        var panel = Host.find("add_food_panel");
        // Sound objects are counted before the message, so exactly one new clone can be checked.
        int sounds = Engine.scene.Count(o => o.name == "se_menu_show(Clone)");
        mr.setInfo("Hello", panel, "closePanel", se.instance.se_menu_show);
        Assert.Equal("Hello", Host.text("txt_msg"));
        Assert.Equal(sounds + 1, Engine.scene.Count(o => o.name == "se_menu_show(Clone)"));
        Host.run("tap scene_info hideInfo");
        // Dismissing the message runs closePanel on the panel.
        Assert.False(panel.activeSelf);
        Host.run("open add_food_panel");
        // A message with no callback must not run closePanel a second time.
        mr.setInfo("Again", se.instance.se_menu_show);
        Host.run("tap scene_info hideInfo");
        mr.setConfirm("Sure?", panel, "closePanel", se.instance.se_menu_show);
        // Closing the confirm panel without answering runs no callback, so the panel stays open.
        Host.run("close scene_confirm");
        Assert.True(panel.activeSelf);
    }
}
