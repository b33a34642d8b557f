/*
 * Each LateUpdate keeps this label a fixed offset above its target and turned to the main camera's
 * forward; it idles until both exist.
 */
using UnityEngine;
using TMPro;

public class NameTag : MonoBehaviour {
    public Transform target;
    public TextMeshProUGUI label;
    public Vector3 worldOffset = new Vector3(0, 2f, 0);
    private Camera cam;

    void Awake() {
        cam = Camera.main;
    }

    public void SetNickname(string nick) {
        if (label) label.text = nick;
    }

    void LateUpdate() {
        if (!target || !cam) return;
        transform.position = target.position + worldOffset;
        transform.forward = cam.transform.forward;
    }
}
