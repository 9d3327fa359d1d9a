using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class EventTextManager : MonoBehaviour {

    [Header("Damage")]
    public GameObject damageText;           // Will spawn damage text using this prefab
    public float damageDisplayDuration;     // How long the damage text appears for
    [Header("Damage Ability")]
    public GameObject damageAbilityText;
    public float damageAbilityDisplayDuration;
    [Header("Level Up")]
    public GameObject levelUpText;          // Will spawn level up text using this prefab
    public float levelUpDisplayDuration;    // How lon the level up text appears for
    [Header("Score Gain")]
    public GameObject scoreLossText;
    [Header("Other")]
    public GameObject directionalTextFollowPrefab;

    private List<EventText> text;

    public static EventTextManager instance; // Singelton access

    private void Awake() {
        text = new List<EventText>();
        instance = this;
    }
    /// <summary>
    /// Will check the list of text and see if it has any which needs removing, ie: they don't follow anything, or are of a certain time older than currenttime-duration.  True means remove, false means keep.
    /// Will also update the position of the text in the canvas, to follow the world positions of what its attached to.
    /// </summary>
    private void Update() {
        // Removing while iterating forward, so every RemoveAt is followed by --i; without it the
        // element shifted into slot i would be skipped this frame.
        for (var i = 0; i < text.Count; i++) {

            // If the text type is damage, and the stick man it is attached to dies, the object is destroyed, in this instance we remove it from the list
            if (!text[i].spawnedText) { 
                Destroy(text[i].spawnedText);
                text.RemoveAt(i);
                --i;
                continue;
            }

            // Update the time alive, if it is time to remove it, remove it.
            text[i].timeLeftToDisplay -= Time.deltaTime;
            // Updateable (merged score) text never expires here, even when its time runs out;
            // something else must destroy its object, which the check above then notices.
            if (text[i].updateable == false && text[i].timeLeftToDisplay <= 0) {
                Destroy(text[i].spawnedText);
                text.RemoveAt(i);
                --i;
                continue;
            }

            // If the text is attached to a stick man transform, follow it in the world space
            if (text[i].followTransform) {
                text[i].spawnedText.transform.localPosition = Helpers.WorldToCanvas(text[i].followTransform.position);
                text[i].lastFollowObjectWorldTransform = text[i].followTransform.position;
            } else {
                // If the text is a level up, and doesn't have a follow transform, instead stick to the position the follow transform was before it was destroyed.
                text[i].spawnedText.transform.localPosition = Helpers.WorldToCanvas(text[i].lastFollowObjectWorldTransform);
            }

        }
    }

    /// <summary>
    /// Spawn a damage or level up text
    /// </summary>
    /// <param name="a_type">The type of text to spawn</param>
    /// <param name="a_value">What the text wants to display (damage), can be other types too</param>
    /// <param name="a_followTransform">What transform it should stick too</param>
    /// <param name="a_updateExisting">should it attemp to update an existing text?</param>
    public void SpawnText(EventTextType a_type, int a_value, Transform a_followTransform, bool a_updateExisting) {

        // check for an existing event text, and update it if possible
        if (a_updateExisting) { 
            for (var i = 0; i < text.Count; i++) {
                // Merging only happens into an updateable entry on the same transform, and only
                // while ScoreText.Freeze() returns true; otherwise a new text is spawned below.
                if (text[i].updateable == true && text[i].followTransform == a_followTransform) {
                    if (ScoreText.instance && ScoreText.instance.Freeze()) {
                        text[i].value += a_value;
                        // Rewrites the label from the running total, e.g. +10 then +5 shows "+ 15
                        // SCORE".
                        text[i].spawnedTextText.text = "+ " + text[i].value.ToString() + " SCORE";
                        return;
                    }
                }
            }
        }

        // Default values in case of some error
        GameObject a_prefab = null;
        // A zero duration makes a non-updateable entry expire on the first Update after it spawns.
        float a_displayDuration = 0;
        
        // Set the values from the inspector
        switch (a_type) {
            case EventTextType.DAMAGE:
                a_prefab = damageText;
                a_displayDuration = damageDisplayDuration;
                break;
            case EventTextType.DAMAGE_ABILITY:
                a_prefab = damageAbilityText;
                a_displayDuration = damageAbilityDisplayDuration;
                break;
            case EventTextType.LEVEL_UP:
                a_prefab = levelUpText;
                a_displayDuration = levelUpDisplayDuration;
                break;
            case EventTextType.SCORE_GAIN:
                // Score gain uses the scoreLossText prefab; the display time is zero because
                // removal is left to the prefab's own animation.
                a_prefab = scoreLossText;
                a_displayDuration = 0; // handled externally (anim to delete)
                break;
        }

        // Spawn the text object
        GameObject a_spawned = (GameObject)Instantiate(a_prefab, HUDManager.instance.transform);
        Text a_textComponent = a_spawned.GetComponent<Text>();

        // Set the text object value
        switch (a_type) {
            case EventTextType.DAMAGE:
            case EventTextType.DAMAGE_ABILITY:
                a_textComponent.text = a_value.ToString();
                break;
            case EventTextType.SCORE_GAIN:
                a_textComponent.text = "+ " + a_value.ToString() + " SCORE";
                break;
            case EventTextType.LEVEL_UP:
                break;
        }
        // Create a an event text object and add it to the list
        EventText a_event = new EventText(a_spawned, a_followTransform, a_displayDuration, a_updateExisting, a_value);
        text.Add(a_event);
    }

    /// <summary>
    /// Will spawn event text, which follows a path, rather than staying parented to a Skinned mesh renderer mesh.
    /// </summary>
    /// <param name="a_type">The type of text to spawn</param>
    /// <param name="a_value">What the text wants to display</param>
    /// <param name="a_startPos">Where the path starts</param>
    /// <param name="a_direction">Which way the text moves</param>
    public void SpawnDirectionMoveText(EventTextType a_type, int a_value, Vector3 a_startPos, Vector3 a_direction) {
        // Spawn a follow transform object to follow the path
        GameObject a_followPathObj = (GameObject)Instantiate(directionalTextFollowPrefab, a_startPos, Quaternion.identity);

        // Set the direciton of the follow transform
        a_followPathObj.GetComponent<MoveInDirection>().direction = a_direction;



        // Default values in case of some error
        float a_displayDuration = 0;

        // Set the values from the inspector
        switch (a_type) {
            case EventTextType.DAMAGE:
                a_displayDuration = damageDisplayDuration;
                break;
            case EventTextType.DAMAGE_ABILITY:
                a_displayDuration = damageAbilityDisplayDuration;
                break;
            case EventTextType.LEVEL_UP:
                a_displayDuration = levelUpDisplayDuration;
                break;
            case EventTextType.SCORE_GAIN:
                a_displayDuration = 0; // handled externally (anim to delete)
                break;
        }

        // Lazy fix for auto destroying directional float text
        Destroy(a_followPathObj, a_displayDuration + .1f);

        // Call the conventional spawn text function, giving it the follow transform
        SpawnText(a_type, a_value, a_followPathObj.transform, false);
    }
}
