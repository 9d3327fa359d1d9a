/*
 * At Awake, fills a UI Text on the same object with the bundle version and build date.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumber : MonoBehaviour
{
    void Awake()
    {
        Text versionText = GetComponent<Text>();
        // Throws when no Text component is attached, because the label has nowhere to be shown.
        if (versionText == null)
            throw new UnityException("Could not find Text component attached to '" + gameObject.name + "'");

        versionText.text = "v" + CurrentBundleVersion.Version + " (" + CurrentBundleVersion.BuildDate + ")";
    }
}
