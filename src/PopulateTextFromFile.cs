/*
 * On Awake, copies a text asset's contents into this object's Text component, and throws if that
 * component is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopulateTextFromFile : MonoBehaviour
{
    [SerializeField]
    private TextAsset textFile;

    private void Awake()
    {
        var textComponent = GetComponent<Text>();

        if (textComponent == null)
            throw new UnityException("Could not find Text component on '" + gameObject.name + "'");

        textComponent.text = textFile.text;
    }
}
