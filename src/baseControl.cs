/*
 * Drives a start screen that asks a web service for a shared link and offers it through a surprise
 * button, plus debug actions that log or display stored photos. Start runs getLispingCatAd, whose
 * callback shows the button only for a non-empty result that differs from mr.last_url, and then
 * stores it there. btnShowUrl asks for confirmation naming showUrl, which opens mr.last_url. If no
 * link is stored, it plays a fail sound and hides the button. Request addresses come from the
 * static web_root and webservice_root properties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.IO;
using System.Xml;
using UnityEngine.UI;
using System;
using admob;

public class baseControl : MonoBehaviour {
    public GameObject img;
    public Sprite example_sprite;
    public GameObject btnSurprise;

    void Start() {
        btnSurprise.SetActive(false);
        StartCoroutine(getLispingCatAd((string result) => {
            if (!string.IsNullOrEmpty(result)) {
                if (result == mr.last_url) {
                    return;
                }
                else {
                    btnSurprise.SetActive(true);
                    mr.last_url = result;
                }
            }
        }));
    }

    public void btnT1() {
        var photo_list = dataService.db.Table<mr.MRPhoto>().ToList();
        for (int i = 0; i < photo_list.Count; i++) {
            Debug.Log("Photo ID: " + photo_list[i].id);
            Debug.Log("Photo food_id: " + photo_list[i].food_id);
        }
    }

    public void btnT2() {
        StartCoroutine(showPhotoResult());
    }

    /// <summary>
    /// Shows example_sprite for three seconds, then rebuilds the first stored photo from its raw
    /// bytes, width and height and shows that instead. It logs a message when no photo exists.
    /// </summary>
    IEnumerator showPhotoResult() {
        img.GetComponent<Image>().overrideSprite = example_sprite;
        yield return new WaitForSeconds(3);
        var photo = dataService.db.Table<mr.MRPhoto>().FirstOrDefault();
        if (photo == null) {
            Debug.Log("There is no photo.");
        }
        else {
            Texture2D tx = new Texture2D(photo.img_width, photo.img_height);
            tx.LoadRawTextureData(photo.food_img_byte);
            tx.Apply();
            img.GetComponent<Image>().overrideSprite = Sprite.Create(tx, new Rect(0f, 0f, tx.width, tx.height), new Vector2(0.5f, 0.5f), 100);
        }
    }

    /// <summary>
    /// Asks NativeCamera to record a video and plays the file full screen when a path comes back;
    /// the permission result and any exception are logged.
    /// </summary>
    void RecordVideo() {
        try {
            NativeCamera.Permission permission = NativeCamera.RecordVideo((path) => {
                Debug.Log("Video path: " + path);
                if (path != null) {
                    Handheld.PlayFullScreenMovie("file://" + path);
                }
            });
            Debug.Log("Permission result: " + permission);
        }
        catch (Exception ex) {
            Debug.LogError(ex.ToString());
        }
    }

    public void btnShowUrl() {
        if (!string.IsNullOrEmpty(mr.last_url)) {
            mr.setConfirm("要看看今天大舌貓分享的東西嗎？", gameObject, "showUrl", se.instance.se_menu_show);
        }
        else {
            Instantiate(se.instance.se_lock_fail);
            btnSurprise.SetActive(false);
        }
    }

    public void showUrl() {
        Application.OpenURL(mr.last_url);
    }

    public static class webService {
        public static string getLispingCatAd = "getLispingCatAd";
    }

    static string _web_root = "http://webservice.example/";
    static string _webservice_root;

    public static string web_root {
        get {
            return _web_root;
        }
        set {
            _web_root = value;
        }
    }

    /// <summary>
    /// Returns the explicitly set value if there is one. While it is null, it is derived from
    /// web_root plus the service page, so changing web_root also moves it.
    /// </summary>
    public static string webservice_root {
        get {
            return _webservice_root ?? web_root + "WSApp.asmx/";
        }
        set {
            _webservice_root = value;
        }
    }

    /// <summary>
    /// Waits for the request, then scans the response for its first XML text node, or logs the
    /// error together with the response text.
    /// </summary>
    public static IEnumerator WaitForRequest(WWW www) {
        yield return www;
        string htmlResponce = www.text;
        string dataString = string.Empty;
        if (www.error == null) {
            var streamReader = new StringReader(htmlResponce);
            var reader = new XmlTextReader(streamReader);
            // Clearing the resolver stops the XML reader from fetching external resources while
            // parsing.
            reader.XmlResolver = null;
            while (reader.Read()) {
                if (reader.NodeType.Equals(XmlNodeType.Text)) {
                    dataString = reader.Value;
                    break;
                }
            }
        }
        else {
            Debug.LogError("WWW error: " + www.error + " Data: " + www.text);
        }
    }

    /// <summary>
    /// Posts an empty form to the service method and passes each XML text node of the reply to
    /// callback, so a reply with several text nodes calls it several times. On a request error it
    /// passes null once.
    /// </summary>
    public IEnumerator getLispingCatAd(Action<string> callback) {
        WWWForm form = new WWWForm();
        WWW www = new WWW(webservice_root + webService.getLispingCatAd, form);
        StartCoroutine(WaitForRequest(www));
        yield return www;
        string htmlResponce = www.text;
        if (www.error == null) {
            var streamReader = new StringReader(htmlResponce);
            var reader = new XmlTextReader(streamReader);
            reader.XmlResolver = null;
            while (reader.Read()) {
                if (reader.NodeType.Equals(XmlNodeType.Text)) {
                    var _result = reader.Value;
                    callback(_result);
                }
            }
        }
        else {
            Debug.Log(www.error);
            callback(null);
        }
    }
}
