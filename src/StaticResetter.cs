/*
 * Sets the static singleton and instance-list fields of several gameplay classes to null and
 * clears ArtContainer's recycle pools, so a later scene can fill them again.
 */
using UnityEngine;

public class StaticResetter
{
    public static void ResetStaticReferences()
    {
        NPC.instances = null;
        Player.instances = null;
        CanvasAccessor.instance = null;
        Controller.instances = null;
        HUDManager.instance = null;
        HUDScoreboard.instance = null;
        SpawnPosManager.instance = null;
        GameOverUI.instance = null;

        ArtContainer.ResetRecyclePools();
    }
}
