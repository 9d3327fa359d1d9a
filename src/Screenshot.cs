/*
 * Saves a PNG of the screen whenever the configured key is pressed, upscaled by sizeMultiplier,
 * with a file name built from the local date and time.
 */
using UnityEngine;

public class Screenshot : MonoBehaviour
{
    [SerializeField]
    private KeyCode key = KeyCode.S;
    [Range(0, 80)]
    [SerializeField]
    private int sizeMultiplier = 4;

    void Update()
    {
        if (Input.GetKeyDown(this.key))
        {
            string path = "Screenshot_";

            // Only slashes and colons are stripped, so any other separators in the current
            // culture's formats stay in the file name.
            string date = System.DateTime.Now.ToShortDateString().Replace("/", string.Empty);
            string time = System.DateTime.Now.ToLongTimeString().Replace(":", string.Empty);

            path = path + date + "_" + time + ".png";

            Debug.Log("Screenshot saving to: " + path);

            Application.CaptureScreenshot(path, this.sizeMultiplier);
        }
    }
}
