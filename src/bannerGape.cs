/*
 * Reserves room for a banner ad by setting this RectTransform's height to the banner height in
 * screen pixels, or by pushing its top edge down by it. Either way the value is divided by the
 * parent's x scale.
 */
using UnityEngine;

public class bannerGape : MonoBehaviour {
    public GameObject parent;
    public bool set_size;
    public bool set_top;

    // Use this for initialization
    void Start() {
        float _scale = 1;
        if (parent != null) {
             _scale = parent.GetComponent<RectTransform>().localScale.x;
        }

        if (set_size) {
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().rect.width, getBaseSize()/_scale);
        }

        if (set_top) {
            var _rectTransform = GetComponent<RectTransform>();
            float _tmp_size = -1 * getBaseSize()/_scale;
            _rectTransform.offsetMax = new Vector2(_rectTransform.offsetMax.x, _tmp_size);
        }
    }

    /// <summary>
    /// Scales the banner height by dpi/160; for example, 320 dpi doubles it.
    /// </summary>
    public float getBaseSize() {
        return admob.AdSize.Banner.Height * (Screen.dpi/160);
    }
}
