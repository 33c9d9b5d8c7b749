/*
 * At start, switches to a window as wide as the monitor's current resolution and 90% as tall, with
 * each size truncated to whole pixels.
 */
using UnityEngine;

public class WindowSizeController : MonoBehaviour
{
    void Start()
    {
        int screenWidth = Screen.currentResolution.width;
        int screenHeight = Screen.currentResolution.height;

        int targetWidth = (int)(screenWidth * 1.0f);
        int targetHeight = (int)(screenHeight * 0.9f);

        Screen.SetResolution(targetWidth, targetHeight, FullScreenMode.Windowed);
    }
}
