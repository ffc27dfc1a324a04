/*
 * Edits one food record and up to five attached photos: it either creates a new record, or updates
 * or deletes an existing one. The caller picks the mode by calling one of the two initializeData
 * overloads. Each clears the photo list and index, fills the inputs and shows only the matching
 * action buttons. Photos live in photo_set_collection, with img_idx marking the one shown;
 * capture, paging and renewView all read or move that index. addFood, updateFood and runDeleteFood
 * write through the shared dataService.db connection and then hand closePanel to an info dialog.
 * Disabling the panel refreshes and re-enables the food edit list that OnEnable dimmed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using admob;

using UnityEngine.UI;
using System;

public class addFoodPanel : MonoBehaviour {
    [Header("inputs")]
    public GameObject input_food;
    public GameObject input_food_des;
    public GameObject check_treasure;
    public GameObject check_rand;
    public GameObject img_food;
    public GameObject img_none;
    public GameObject txt_photo_count;

    [Header("Data")]
    public mr.MRFood food_entity;
    /// <summary>
    /// Position of the displayed photo in photo_set_collection. It is only read as an index when
    /// the list is non-empty, and focusImagePanel can overwrite it when it closes.
    /// </summary>
    public int img_idx;
    /// <summary>
    /// Photos shown in the panel. Entries loaded by the edit-mode initializeData have is_new false;
    /// entries added by camera or picker have is_new true, and only those are inserted by
    /// updateFood.
    /// </summary>
    public List<mr.photoSet> photo_set_collection = new List<mr.photoSet>();

    [Header("Responsive Design")]
    public GameObject right_panel;
    public GameObject temp_panel;
    public GameObject img_container;
    public GameObject page_container;
    public GameObject photo_btn_container;

    [Header("Buttons")]
    public GameObject btn_add;
    public GameObject btn_update;
    public GameObject btn_delete;

    public GameObject scroll_bar;

    [Header("Other Components")]
    public GameObject txt_title;
    public GameObject txt_image_title;

    // Use this for initialization
    void Start() {
        txt_image_title.GetComponent<Text>().text = "封面圖片";
        // Registers setRspLayout as an orientation-change listener, so the image blocks can be
        // moved again after the panel is already open.
        orientationManager.AddOrientationChangeListener(setRspLayout);
    }

    void OnEnable() {
        Instantiate(se.instance.se_menu_show);
        // Started as a coroutine because resetScrollBar waits one frame before setting the value.
        StartCoroutine(resetScrollBar());
        setRspLayout();

        //Disable box5
        mr.scene.food_edit_list.GetComponent<CanvasGroup>().alpha = 0f;
        // Together with the zero alpha above, this hides the food edit list and blocks its input
        // while this panel is open. OnDisable restores both, so the two must stay paired.
        mr.scene.food_edit_list.GetComponent<CanvasGroup>().interactable = false;
    }

    /// <summary>
    /// Refreshes the food edit list before showing it again, so it reflects any insert, update or
    /// delete made here.
    /// </summary>
    void OnDisable() {
        //Call update list
        mr.scene.food_edit_list.GetComponent<foodEditList>().updatePanel();
        //Enable box5
        mr.scene.food_edit_list.GetComponent<CanvasGroup>().alpha = 1f;
        mr.scene.food_edit_list.GetComponent<CanvasGroup>().interactable = true;
    }

    /// <summary>
    /// Reparents the image, page counter and photo buttons under right_panel for either landscape
    /// orientation. Every other device orientation, including face up, face down and unknown, moves
    /// them under temp_panel.
    /// </summary>
    void setRspLayout() {
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
            Debug.Log("Layout landscape");
            img_container.transform.SetParent(right_panel.transform);
            page_container.transform.SetParent(right_panel.transform);
            photo_btn_container.transform.SetParent(right_panel.transform);
        }
        else {
            Debug.Log("Layout others");
            img_container.transform.SetParent(temp_panel.transform);
            page_container.transform.SetParent(temp_panel.transform);
            photo_btn_container.transform.SetParent(temp_panel.transform);
        }
    }

    /// <summary>
    /// Yields one frame, then sets the scrollbar value to 1, so the reset is applied after the
    /// frame in which the panel was enabled.
    /// </summary>
    public IEnumerator resetScrollBar() {
        yield return null;
        scroll_bar.GetComponent<Scrollbar>().value = 1;
    }

    /// <summary>
    /// Edit mode: loads the food's stored photos with is_new false, copies the food's fields into
    /// the inputs and toggles, and shows only the update and delete buttons.
    /// </summary>
    public void initializeData(mr.MRFood _food) {
        //Initialize
        img_idx = 0;

        //Get photo list from database.
        photo_set_collection.Clear();

        //Set UI
        txt_title.GetComponent<Text>().text = "更新餐廳／食物";

        // This first renewView shows the empty state right after the clear; the second one, after
        // loading, shows photo 0 if any photos exist.
        renewView();

        var photo_list = mr.getFoodPhotos(_food.id);
        for (int i = 0; i < photo_list.Count; i++) {
            Texture2D _texture = mr.getPhotoTexture(photo_list[i]);
            mr.photoSet set = new mr.photoSet();
            set.photo_id = photo_list[i].id;
            set.texture = _texture;
            set.sprite = mr.getTextureSprite(_texture);
            set.is_new = false;
            photo_set_collection.Add(set);
        }

        renewView();

        // food_entity holds the passed object itself, so updateFood and runDeleteFood work on this
        // record's id.
        food_entity = _food;
        input_food.GetComponent<InputField>().text = food_entity.food_name;
        input_food_des.GetComponent<InputField>().text = food_entity.food_description;
        check_treasure.GetComponent<Toggle>().isOn = food_entity.is_treasure;
        check_rand.GetComponent<Toggle>().isOn = food_entity.is_rand;

        btn_add.SetActive(false);
        btn_update.SetActive(true);
        btn_delete.SetActive(true);
    }

    /// <summary>
    /// New mode: starts a fresh MRFood with treasure on and rand off, clears both inputs, and shows
    /// only the add button.
    /// </summary>
    public void initializeData() {
        //Initialize
        img_idx = 0;

        //Preparation
        photo_set_collection.Clear();
        //Set UI
        txt_title.GetComponent<Text>().text = "有更好的建議嗎？";
        renewView();
        //Preparation
        food_entity = new mr.MRFood();
        food_entity.is_rand = false;
        food_entity.is_treasure = true;
        input_food.GetComponent<InputField>().text = string.Empty;
        input_food_des.GetComponent<InputField>().text = string.Empty;
        check_treasure.GetComponent<Toggle>().isOn = food_entity.is_treasure;
        check_rand.GetComponent<Toggle>().isOn = food_entity.is_rand;

        btn_add.SetActive(true);
        btn_update.SetActive(false);
        btn_delete.SetActive(false);
    }

    /// <summary>
    /// Saves only when the name field is non-empty; otherwise it shows a prompt and writes nothing
    /// to the database.
    /// </summary>
    public void addFood() {
        var food_txt = input_food.GetComponent<InputField>().text;
        var food_des = input_food_des.GetComponent<InputField>().text;

        //Check inputted fields.
        if (!string.IsNullOrEmpty(food_txt)) {
            food_entity.food_name = food_txt;
            food_entity.food_description = food_des;
            food_entity.is_treasure = check_treasure.GetComponent<Toggle>().isOn;
            food_entity.is_rand = check_rand.GetComponent<Toggle>().isOn;
            food_entity.created_time = DateTime.Now;

            //Create food entity.
            dataService.db.Insert(food_entity);

            //Create photo entity
            for (int i = 0; i < photo_set_collection.Count; i++) {
                // Photos are inserted after the food row, so food_entity.id is read only once the
                // food has been inserted. Each row stores the texture's raw bytes plus its width
                // and height, which are needed to rebuild the texture.
                var _photo = new mr.MRPhoto();
                _photo.food_id = food_entity.id;
                _photo.food_img_byte = photo_set_collection[i].texture.GetRawTextureData();
                _photo.img_width = photo_set_collection[i].texture.width;
                _photo.img_height = photo_set_collection[i].texture.height;
                dataService.db.Insert(_photo);
            }

            mr.setInfo(mr.ts("新增成功！", "Data successfully added!"), gameObject, "closePanel", se.instance.se_special_button);
        }
        else {
            mr.setInfo(mr.ts("請輸入食物名稱！", "Please enter food name."), se.instance.se_menu_negative);
        }
    }

    /// <summary>
    /// Only opens a confirmation dialog and names runDeleteFood there; no data is removed by this
    /// method itself.
    /// </summary>
    public void deleteFood() {
        //Confirm panel.
        mr.setConfirm(mr.ts("確定要刪除這個食物？", "Are you sure you want to delete this food?"), gameObject, "runDeleteFood", se.instance.se_menu_show);
    }

    /// <summary>
    /// Removes each stored photo of the food with its own Delete call, then the food row, then
    /// reports through an info dialog that names closePanel.
    /// </summary>
    public void runDeleteFood() {
        //Delete original photo entity.
        var photo_list = mr.getFoodPhotos(food_entity.id);
        Debug.Log("Delete photo count = " + photo_list.Count);
        for (int i = 0; i < photo_list.Count; i++) {
            Debug.Log("Delete photo id = " + photo_list[i].id);
            dataService.db.Delete(photo_list[i]);
        }

        //Delete original food entity.
        Debug.Log("Delete food id = " + food_entity.id);
        dataService.db.Delete(food_entity);

        mr.setInfo(mr.ts("紀錄已經成功刪除。", "Data successfully removed."), gameObject, "closePanel", se.instance.se_lock_fail);
    }

    public void closePanel() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Overwrites food_entity from the inputs and updates its row, resetting created_time to now.
    /// The name is not checked for emptiness here, unlike addFood. Only entries with is_new set are
    /// inserted, so photos loaded from the database are not stored twice.
    /// </summary>
    public void updateFood() {
        var food_txt = input_food.GetComponent<InputField>().text;
        var food_des = input_food_des.GetComponent<InputField>().text;

        //Update food entity.
        food_entity.food_name = food_txt;
        food_entity.food_description = food_des;
        food_entity.is_treasure = check_treasure.GetComponent<Toggle>().isOn;
        food_entity.is_rand = check_rand.GetComponent<Toggle>().isOn;
        food_entity.created_time = System.DateTime.Now;
        dataService.db.Update(food_entity);
        
        //Create photo entity
        Debug.Log("photo_set_colleciton.Count = " + photo_set_collection.Count);
        for (int i = 0; i < photo_set_collection.Count; i++) {
            if (photo_set_collection[i].is_new) {               
                var _photo = new mr.MRPhoto();
                _photo.food_id = food_entity.id;
                _photo.food_img_byte = photo_set_collection[i].texture.GetRawTextureData();
                _photo.img_width = photo_set_collection[i].texture.width;
                _photo.img_height = photo_set_collection[i].texture.height;
                dataService.db.Insert(_photo);
            }
        }

        mr.setInfo(mr.ts("更新完成！", "Successfully updated!"), gameObject, "closePanel", se.instance.se_special_button);
    }

    public void btnTakePicture() {
        // With five photos already present, it shows a limit message and captures nothing.
        if (photo_set_collection.Count == 5)
        {
            mr.setInfo(mr.ts("照片數已達上限5，請先刪除照片再進行添加。", string.Empty), se.instance.se_menu_negative);
            return;
        }

        // A null texture adds no entry, but img_idx is still set to the last position before the
        // view is refreshed.
        Texture2D tx = mr.takePicture();

        if (tx != null) {
            mr.photoSet _addset = new mr.photoSet();
            _addset.texture = tx;
            _addset.sprite = mr.getTextureSprite(tx);
            _addset.is_new = true;
            photo_set_collection.Add(_addset);
        }

        //Set to last idx.
        img_idx = photo_set_collection.Count - 1;

        //Display Image
        renewView();
    }

    public void btnPickPhotos() {
        // Same flow as btnTakePicture, but fed by the image picker; any exception is logged
        // instead of propagating.
        try {
            if (photo_set_collection.Count == 5) {
                mr.setInfo(mr.ts("照片數已達上限5，請先刪除照片再進行添加。", string.Empty), se.instance.se_menu_negative);
                return;
            }

            Texture2D tx = mr.pickImage();

            if (tx != null) {
                mr.photoSet _addset = new mr.photoSet();
                _addset.texture = tx;
                _addset.sprite = mr.getTextureSprite(tx);
                _addset.is_new = true;
                photo_set_collection.Add(_addset);
            }

            //Set to last idx.
            img_idx = photo_set_collection.Count - 1;

            //Display Image
            renewView();
        }
        catch (Exception ex) {
            Debug.LogError(ex.ToString());
        }
    }

    /// <summary>
    /// Shows "- / -" when there are no photos, otherwise a one-based position; for example, img_idx
    /// 1 of 3 photos shows "2 / 3".
    /// </summary>
    void renewPhotoText() {
        if (photo_set_collection.Count == 0) {
            txt_photo_count.GetComponent<Text>().text = "- / -";
        }
        else {
            txt_photo_count.GetComponent<Text>().text = (img_idx + 1) + " / " + photo_set_collection.Count;
        }
    }

    /// <summary>
    /// An empty list only plays a negative sound. Otherwise the index advances and wraps, so with 3
    /// photos index 2 goes back to 0.
    /// </summary>
    public void btnNextImg() {
        if (photo_set_collection.Count == 0) {
            Instantiate(se.instance.se_btn_negative);
            return;
        }

        //Play sound.
        Instantiate(se.instance.se_menu_show);

        if (img_idx == (photo_set_collection.Count - 1)) {
            img_idx = 0;
        }
        else {
            img_idx += 1;
        }
        renewView();
    }

    /// <summary>
    /// Mirror of btnNextImg: with 3 photos, index 0 wraps to 2.
    /// </summary>
    public void btnPreviousImg() {
        if (photo_set_collection.Count == 0) {
            Instantiate(se.instance.se_btn_negative);
            return;
        }

        //Play sound.
        Instantiate(se.instance.se_menu_show);

        if (img_idx == 0) {
            img_idx = photo_set_collection.Count - 1;
        }
        else {
            img_idx -= 1;
        }
        renewView();

    }

    /// <summary>
    /// Only activates large_img_panel; no photo or index is passed to it here.
    /// </summary>
    public void btnShowLargeImg() {
        mr.scene.large_img_panel.SetActive(true);
    }

    /// <summary>
    /// Public because focusImagePanel calls it after writing img_idx. It swaps between the
    /// placeholder and the image, and sizes the image with mr.getImageWidth and mr.getImageHeight,
    /// given 145 and the current texture's width and height.
    /// </summary>
    public void renewView() {
        //Display image.
        if (photo_set_collection.Count == 0) {
            img_none.SetActive(true);
            img_food.SetActive(false);
            txt_image_title.SetActive(false);
        }
        else {
            img_none.SetActive(false);
            img_food.SetActive(true);
            txt_image_title.SetActive(true);

            img_food.GetComponent<Image>().sprite = photo_set_collection[img_idx].sprite;

            img_food.GetComponent<RectTransform>().sizeDelta = new Vector2(
                mr.getImageWidth(145, photo_set_collection[img_idx].texture.width, photo_set_collection[img_idx].texture.height),
                mr.getImageHeight(145, photo_set_collection[img_idx].texture.width, photo_set_collection[img_idx].texture.height));
        }

        //Display text.
        renewPhotoText();
    }
}
