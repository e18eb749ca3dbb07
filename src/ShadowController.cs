/*
 * Keeps a shadow object a fixed distance from its parent, in the direction opposite the camera's
 * up vector, and turns it with either the camera or the rotation it had at Start.
 */
using UnityEngine;

public class ShadowController : MonoBehaviour
{
    public float distance;
    public bool isStatic;
    public bool followCameraRotation;
    public Quaternion rotation;

    // Use this for initialization
    void Start()
    {
        rotation = transform.rotation;
    }

    // Update is called once per frame
    void Update()
    {
        // Static shadows are moved only when UpdateShadow is called directly.
        if (isStatic) { return; }

        UpdateShadow();
    }

    public void UpdateShadow()
    {
        Vector3 dir = -Camera.main.transform.up;
        // The offset runs along the camera's down direction, so the shadow stays on the same
        // screen side when the camera turns.
        Vector3 shadowPos = transform.parent.position + (dir * distance);
        transform.position = shadowPos;
        transform.rotation = followCameraRotation ? Camera.main.transform.rotation : rotation;
    }
}
