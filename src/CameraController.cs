/*
 * Caps the frame rate at 60 and sizes the orthographic camera to the screen's aspect ratio.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private float resolutionX = 1920;

    void Start()
    {
        Application.targetFrameRate = 60;

        Fit();
    }

    void Update()
    {
        float fps = 1.0f / Time.smoothDeltaTime;
    }

    private void Fit()
    {
        float unitsPerPixel = 320;
        float currentRatio = (float)Screen.width / Screen.height;
        // This works out to 6 / aspect, so 16:9 gives a size of 3.375.
        Camera.main.orthographicSize = resolutionX / currentRatio / unitsPerPixel;
    }
}
