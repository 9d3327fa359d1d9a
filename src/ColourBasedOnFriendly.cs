/*
 * Sets this object's colour to the friendly or hostile colour. It uses a SpriteRenderer if there
 * is one and otherwise falls back to the material of any other Renderer.
 */
using UnityEngine;

public class ColourBasedOnFriendly : MonoBehaviour
{
    [SerializeField]
    Color friendlyColor = Color.green;
    [SerializeField]
    Color hostileColor = Color.red;
    
    public void Refresh(bool a_isFriendly) {
        var spriteRenderer = GetComponent<SpriteRenderer>();

        if (spriteRenderer != null) {
            spriteRenderer.color = a_isFriendly ? friendlyColor : hostileColor;
        }
        else {
            Renderer renderer = GetComponent<Renderer>();
            if (renderer == null)
            {
                // With neither kind of renderer, it only logs a warning with the object's full
                // name.
                Debug.LogWarning("'" + Helpers.GetFullName(transform) + "' - renderer not found to set colour!");
                return;
            }
            
            // Reading renderer.material gives this renderer its own material instance, so other
            // objects that share the material keep their colour.
            renderer.material.color = a_isFriendly ? friendlyColor : hostileColor;
        }
    }
}
