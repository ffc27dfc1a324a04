using UnityEngine;

/// <summary>
/// The sound-effect prefabs; each is instantiated to play once.
/// </summary>
public class se : MonoBehaviour {
    public static se instance;

    public GameObject se_menu_show;
    public GameObject se_btn_negative;
    public GameObject se_menu_negative;
    public GameObject se_special_button;
    public GameObject se_lock_fail;

    void Awake() {
        instance = this;
    }
}
