/*
 * Shows one food's title, description and stored photos in a viewer with page controls, a cycling
 * set of decorative frames, and a layout that follows screen orientation. initializeData loads
 * everything and picks the starting photo. The next and previous buttons wrap photo_idx around the
 * list, and renewView refreshes sprite, counter and aspect ratio together. On close it either
 * reopens the main panel or hands the current index back to an open addFoodPanel.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class focusImagePanel : MonoBehaviour {
    [System.Serializable]
    public class gameobjectSet {
        [SerializeField]
        public GameObject frame;   //框框
        [SerializeField]
        public GameObject frame_top;    //框框上方的banner
    }

    [Header("Basic")]
    public GameObject img_area;
    public GameObject img;
    public GameObject img_none;
    public GameObject txt_count;

    [Header("Responsive")]
    public GameObject vertical_container;
    public GameObject horizontal_container;

    [Header("Frame")]
    public GameObject txt_food_title;
    public GameObject txt_des_horizontal;
    public GameObject txt_des_vertical;

    mr.MRFood food_entity;
    public List<mr.photoSet> photo_set_collection = new List<mr.photoSet>();

    int photo_idx = 0;
    int frame_idx = 0;

    public List<gameobjectSet> frame_collection = new List<gameobjectSet>(); //框框相關物件集

    bool open_main_scene = false;

    // Use this for initialization
    void Start() {
        orientationManager.AddOrientationChangeListener(renewImageSize);
    }

    void OnEnable() {
        Instantiate(se.instance.se_menu_show);
    }

    /// <summary>
    /// Resets both indexes and fills both description texts with the food's description, or with a
    /// placeholder when it is empty. It then loads the photos and starts on the last one marked
    /// is_main, or on photo 0 if none is.
    /// </summary>
    public void initializeData(mr.MRFood _food, bool _open_main_scene) {
        frame_idx=0;    //目前要顯示在抓框的編號
        photo_idx = 0;  //目前顯示在照片編號
        open_main_scene = _open_main_scene;     //是否此頁面是來自主畫面點選
        food_entity = _food;
        txt_food_title.GetComponent<Text>().text = food_entity.food_name;   //標題文字=菜色名稱

        string _des = string.IsNullOrEmpty(food_entity.food_description) ? mr.ts("（尚未添加說明）",string.Empty) : food_entity.food_description;
        txt_des_horizontal.GetComponent<Text>().text = _des;
        txt_des_vertical.GetComponent<Text>().text = _des;

        var photos = mr.getFoodPhotos(food_entity.id);
        photo_set_collection.Clear();
        for (int i = 0; i < photos.Count; i++) {
            mr.photoSet _set = new mr.photoSet();
            _set.texture = mr.getPhotoTexture(photos[i]);
            _set.sprite = mr.getTextureSprite(_set.texture);
            _set.is_new = true;
            photo_set_collection.Add(_set);


            if (photos[i].is_main == true) {
                photo_idx = i;
            }
        }

        // setFrame advances before showing, so starting from frame_idx 0 with three frames, the
        // first frame shown is index 1. With no photos, no frame is changed.
        setFrame();

        renewView();
        renewImageSize();
    }

    /// <summary>
    /// With 4 photos, index 3 wraps to 0; an empty list only plays a negative sound.
    /// </summary>
    public void btnNext() {
        if (photo_set_collection.Count == 0) {
            Instantiate(se.instance.se_menu_negative);
            return;
        }

        //Play sound.
        Instantiate(se.instance.se_menu_show);

        if (photo_idx == (photo_set_collection.Count - 1)) {
            photo_idx = 0;
        }
        else {
            photo_idx += 1;
        }

        renewView();
    }

    public void btnPrevious() {
        if (photo_set_collection.Count == 0) {
            Instantiate(se.instance.se_menu_negative);
            return;
        }

        //Play sound.
        Instantiate(se.instance.se_menu_show);

        if (photo_idx == 0) {
            photo_idx = photo_set_collection.Count - 1;
        }
        else {
            photo_idx -= 1;
        }
        renewView();
    }

    /// <summary>
    /// The index is copied straight into addFoodPanel.img_idx, so it points at the same image only
    /// if both lists hold the same photos in the same order.
    /// </summary>
    public void btnClosePanel() {
        if (open_main_scene) {
            mr.scene.lisping_cat_panel.SetActive(true);
        }
        else if (mr.scene.add_food_panel.activeSelf) {
            mr.scene.add_food_panel.GetComponent<addFoodPanel>().img_idx=photo_idx;
            mr.scene.add_food_panel.GetComponent<addFoodPanel>().renewView();
        }
        gameObject.SetActive(false);
    }

    void renewView() {
        renewSprite();
        renewPage();
        renewImageSize();
    }

    void renewSprite() {
        if (photo_set_collection.Count > 0) {
            img_area.SetActive(true);
            img_none.SetActive(false);

            img.GetComponent<Image>().sprite = photo_set_collection[photo_idx].sprite;
        }
        else {
            img_area.SetActive(false);
            img_none.SetActive(true);
        }
    }

    void renewPage() {
        if (photo_set_collection.Count == 0) {
            txt_count.GetComponent<Text>().text = "- / -";
        }
        else {
            txt_count.GetComponent<Text>().text = (photo_idx + 1) + " / " + photo_set_collection.Count;
        }
    }

    /// <summary>
    /// Picks the container from Screen.orientation, then sets the aspect ratio to width over
    /// height; for example, 800 by 600 gives about 1.333. It returns early with no photos so that
    /// no texture is read.
    /// </summary>
    void renewImageSize() {
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight) {
            horizontal_container.SetActive(true);
            vertical_container.SetActive(false);
        }
        else {
            horizontal_container.SetActive(false);
            vertical_container.SetActive(true);
        }

        if (photo_set_collection.Count == 0) {
            return;
        }
        img.GetComponent<AspectRatioFitter>().aspectRatio = (float)photo_set_collection[photo_idx].texture.width / photo_set_collection[photo_idx].texture.height;
    }

    public void btnNextFrame() {    //下一個框框
        Instantiate(se.instance.se_menu_show);
        setFrame();
    }

    void setFrame() {   //顯示框框
        if (photo_set_collection.Count == 0) {
            return;
        }
        // Wraps to 0 after the last frame, then activates only the frame at frame_idx; the
        // frame_top objects are not toggled here.
        if (frame_idx == (frame_collection.Count - 1)) {
            frame_idx = 0;
        }
        else {
            frame_idx += 1;
        }

        for (int i = 0; i < frame_collection.Count; i++) {
            if (i == frame_idx) {
                frame_collection[i].frame.SetActive(true);
            }
            else {
                frame_collection[i].frame.SetActive(false);
            }
        }
    }
}
