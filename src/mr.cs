using UnityEngine;
using SQLite;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The app's shared data and helpers: the tables, the scene's panels, the flags kept across starts,
/// the language, the message panels and the photo helpers.
/// </summary>
public class mr : MonoBehaviour {
    public static mr scene;

    [Header("Panels")]
    public GameObject lisping_cat_panel;
    public GameObject lisping_cat;
    public GameObject food_edit_list;
    public GameObject add_food_panel;
    public GameObject large_img_panel;
    public GameObject focus_img_panel;
    public GameObject scene_info;
    public GameObject scene_confirm;

    void Awake() {
        scene = this;
    }

    public class MRFood {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string food_name { get; set; }
        public string food_description { get; set; }
        public bool is_treasure { get; set; }
        public bool is_rand { get; set; }
        public System.DateTime created_time { get; set; }
    }

    public class MRPhoto {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int food_id { get; set; }
        public byte[] food_img_byte { get; set; }
        public int img_width { get; set; }
        public int img_height { get; set; }
        public bool is_main { get; set; }
    }

    [System.Serializable]
    public class photoSet {
        public int photo_id;
        public Texture2D texture;
        public Sprite sprite;
        public bool is_new;
    }

    // Flags kept across starts; each is 0 until done.
    public static int is_db_created {
        get { return PlayerPrefs.GetInt("is_db_created"); }
        set { PlayerPrefs.SetInt("is_db_created", value); PlayerPrefs.Save(); }
    }

    public static int is_tutorial_done {
        get { return PlayerPrefs.GetInt("is_tutorial_done"); }
        set { PlayerPrefs.SetInt("is_tutorial_done", value); PlayerPrefs.Save(); }
    }

    public static int is_main_tutorial_done {
        get { return PlayerPrefs.GetInt("is_main_tutorial_done"); }
        set { PlayerPrefs.SetInt("is_main_tutorial_done", value); PlayerPrefs.Save(); }
    }

    public static string last_url {
        get { return PlayerPrefs.GetString("last_url"); }
        set { PlayerPrefs.SetString("last_url", value); PlayerPrefs.Save(); }
    }

    public enum language { ZH, EN }

    public static language getLanguage() {
        var _language = Application.systemLanguage;
        if (_language == SystemLanguage.Chinese || _language == SystemLanguage.ChineseSimplified || _language == SystemLanguage.ChineseTraditional)
            return language.ZH;
        return language.EN;
    }

    /// <summary>
    /// The text in the current language; the Chinese one where no English is given.
    /// </summary>
    public static string ts(string _zh, string _en = null) {
        if (getLanguage() == language.EN && !string.IsNullOrEmpty(_en))
            return _en;
        return _zh;
    }

    public static void setInfo(string _text, GameObject _sound) {
        scene.scene_info.SetActive(true);
        scene.scene_info.GetComponent<infoPanel>().setInfoContent(_text);
        Instantiate(_sound);
    }

    /// <summary>
    /// The info panel sends _method to _target once, when it is dismissed.
    /// </summary>
    public static void setInfo(string _text, GameObject _target, string _method, GameObject _sound) {
        scene.scene_info.SetActive(true);
        scene.scene_info.GetComponent<infoPanel>().setInfoContent(_text, _target, _method);
        Instantiate(_sound);
    }

    /// <summary>
    /// Its yes button calls hideInfo, which sends _method to _target; its no button only closes it.
    /// </summary>
    public static void setConfirm(string _text, GameObject _target, string _method, GameObject _sound) {
        scene.scene_confirm.SetActive(true);
        scene.scene_confirm.GetComponent<infoPanel>().setInfoContent(_text, _target, _method);
        Instantiate(_sound);
    }

    public static List<MRPhoto> getFoodPhotos(int _food_id) {
        return dataService.db.Table<MRPhoto>().Where(x => x.food_id == _food_id).ToList();
    }

    /// <summary>
    /// Rebuilds the texture from the stored raw bytes and size.
    /// </summary>
    public static Texture2D getPhotoTexture(MRPhoto _photo) {
        Texture2D _texture = new Texture2D(_photo.img_width, _photo.img_height);
        _texture.LoadRawTextureData(_photo.food_img_byte);
        _texture.Apply();
        return _texture;
    }

    public static Sprite getTextureSprite(Texture2D _texture) {
        return Sprite.Create(_texture, new Rect(0f, 0f, _texture.width, _texture.height), new Vector2(0.5f, 0.5f), 100);
    }

    public static Sprite getPhotoSprite(MRPhoto _photo) {
        return getTextureSprite(getPhotoTexture(_photo));
    }

    public static void setMainPhoto(MRPhoto _photo) {
        _photo.is_main = true;
        dataService.db.Update(_photo);
    }

    /// <summary>
    /// The size that fits the image within a _bound x _bound box, keeping its aspect ratio; for
    /// example 290 x 145 within 145 gives 145 x 72.5.
    /// </summary>
    public static float getImageWidth(float _bound, float _width, float _height) {
        return _width >= _height ? _bound : _bound * _width / _height;
    }

    public static float getImageHeight(float _bound, float _width, float _height) {
        return _height >= _width ? _bound : _bound * _height / _width;
    }

    /// <summary>
    /// Null when no picture was taken.
    /// </summary>
    public static Texture2D takePicture() {
        Texture2D _texture = null;
        NativeCamera.TakePicture((path) => {
            if (path != null) {
                _texture = NativeCamera.LoadImageAtPath(path);
            }
        });
        return _texture;
    }

    /// <summary>
    /// Null when no image was picked.
    /// </summary>
    public static Texture2D pickImage() {
        Texture2D _texture = null;
        NativeGallery.GetImageFromGallery((path) => {
            if (path != null) {
                _texture = NativeGallery.LoadImageAtPath(path);
            }
        });
        return _texture;
    }

    public static PlayMakerFSM getFsm(GameObject _object, string _name) {
        foreach (var _fsm in _object.GetComponents<PlayMakerFSM>()) {
            if (_fsm.FsmName == _name) {
                return _fsm;
            }
        }
        return null;
    }
}
