/*
 * Drives one character's visuals: timed material flashes for hits, charge gains and counters,
 * hiding during invincibility, eye texture offsets, reticle colour, equipment spawning and pooled
 * particle effects. Each frame, Update polls the parent Player and advances the timers. Each
 * change of flash state goes through SetFlashState, which swaps renderer materials and toggles
 * artObject's children. EquipItems must run before any flash can show, because it builds the
 * renderer list and the saved materials that SetFlashState restores from. It rebuilds both after
 * each item swap. Particle pools are static, shared by all instances and keyed by prefab name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArtContainer : MonoBehaviour
{
    #region Types
    /// <summary>
    /// Only one state is held at a time, so a hit, a counter pulse and an invincibility blink
    /// overwrite each other and the last SetFlashState call wins. CounterOff, InvincibleOff and
    /// NotFlashing all show the saved materials, and InvincibleOn is the only state that hides
    /// artObject's children.
    /// </summary>
    public enum FlashState
    {
        NotFlashing,
        Hit,
        ChargeUp,
        CounterOn,
        CounterOff,
        InvincibleOn,
        InvincibleOff,
    }

    //Colour states of the reticle held above the art's head
    public enum ReticleColors
    {
        Default,
        Stronger,
        Weaker
    }
    #endregion

    #region Fields
    //Prefabs
    [Header("Prefabs")]
    public GameObject deathPFXPrefab;

    //Art
    [Header("Hierarchy - Required")]
    public UnitArtObject artObject;
    /// <summary>
    /// Both swap methods use this without a null check, so it must be assigned.
    /// </summary>
    public Renderer blobInnerRenderer;
    [Header("Hierarchy - Optional")]
    [SerializeField]
    private Renderer blobOuterRenderer;

    //Referenced from inside scene hierarchy
    public Renderer reticleRenderer;

    public Animator npcAnimator;

    //Flashing
    [Header("Flashing")]
    public Material onHitFlashMaterial;   //This item will flash to indicate damage taken
    public float onHitFlashDuration;      //This is the time player's art will flash after item

    //Materials
    public Material onChargeIncreasedMaterial;   //Flash once after your charge has gone up
    public float onChargeIncreasedFlashDuration;  //Time for above flash

    //Counter
    public Material counterFlashMaterial; //This item will flash to pulse during counters
    public float onCounterFlashGoldTime; //Gold time for pulse/counter powered up
    public float onCounterFlashNormalTime;   // Non-gold time for pulse/counter powered up

    //Invincible
    public float invincibleVisibleFlashDuration;
    public float invincibleInvisibleFlashDuration;

    //Eye expressions
    [SerializeField, Header("Eye Expressions")]
    private bool eyesUseUVsDirectly = false;
    public Renderer[] eyesRenderer = null;        //Renderer for eyelid mesh used to show expressions
    [SerializeField]
    private Transform[] eyesAnimController = null;//Transform that animates the UVs of the eyes material

    /// <summary>
    /// Only read when eyesUseUVsDirectly is false, indexed by the controller's local x position
    /// times 100, so that value must stay inside the array bounds.
    /// </summary>
    [SerializeField]
    private Vector2[] eyeUVs = null;              //Corresponds UV offsets with an id that comes from an enum
    /// <summary>
    /// Awake fills this with zeros, one entry per eye renderer; an offset is applied only when the
    /// new snapped value matches this entry.
    /// </summary>
    private Vector2[] lastFrameEyeUVs = null;     //Records the snapped eye offset of the previous frame

    [HideInInspector]
    public Player attachedPlayer;   //Player this is attached to
    [NonSerialized]
    public Animator weaponAnimator;


    public string deathPrefabName = string.Empty;
    #endregion

    #region Flashing
    [Header("Tuning")]
    public float scaleLerpDuration = 0.2f;

    [SerializeField, Space(10)]
    private Renderer[] renderersToNotFlashOnHit;  //Renderers excluded from flashing

    /// <summary>
    /// Built in EquipItems only when attachedPlayer exists; entry i always pairs with
    /// savedMaterials[i].
    /// </summary>
    private List<Renderer> childRenderersForFlashing;   //The children of this hierarchy to flash
    private Material[][] savedMaterials; //The materials of every child used to flash the hit, counters, etc.

    /// <summary>
    /// Shared by the hit and charge flashes: OnHit and OnChargeIncreased both reset it, and
    /// whichever flash started the countdown keeps its material until it runs out.
    /// </summary>
    private float timeLeftToFlash = 0.0f;         //Keeps track of how long until this art should flash in hit
    /// <summary>
    /// Starts at invincibleVisibleFlashDuration from Awake and is reloaded on each toggle.
    /// </summary>
    private float currentInvincibleInvisibleTime; //Keeps track of how long until the invincible is should be in that state

    /// <summary>
    /// Starts at zero, so the first counter update switches to CounterOn at once.
    /// </summary>
    private float currentCounterInvisibleTime; //Keeps track of how long until the counter flash should be in that state

    private FlashState flashing = FlashState.NotFlashing; //Indicates the flashing state of the art
    #endregion

    [HideInInspector]
    public BoostTrail boostTrail; //Trail displayed when invincible

    private Material reticleMaterial; //Cached material used to change its colour
    public WeaponLocator weaponLocator { get; private set; }
    public GameObject weaponHierarchy { get; private set; }  //Create weapon hierarchy holder when weapon is created
    private ReticleColors reticleColor; //Current colour of the reticle, for updating

    private Material[][] eyesMaterials;                    //Cached materials of the eye renderers

    /// <summary>
    /// Empties the static dictionary, so the next SpawnColouredParticle call builds a fresh pool
    /// for each prefab name.
    /// </summary>
    public static void ResetRecyclePools()
    {
        pfxPools.Clear();
    }

    [HideInInspector]
    public bool isChangingScale;

    void Awake()
    {
        // Requires a parent transform; attachedPlayer stays null when the parent has no Player,
        // and the player-only work below is then skipped.
        attachedPlayer = base.transform.parent.GetComponent<Player>();

        if (this.reticleRenderer != null)
        {
            // Renderer.material gives this renderer its own instance, so reticle colour changes
            // affect only this character.
            this.reticleMaterial = this.reticleRenderer.material;
        }

        if(this.eyesRenderer != null)
        {
            this.lastFrameEyeUVs = new Vector2[this.eyesRenderer.Length];
            this.eyesMaterials = new Material[this.eyesRenderer.Length][];

            for (int i = 0; i < this.eyesRenderer.Length; i++)
            {
                // Renderer.materials returns per-renderer instances, so the texture offsets set in
                // UpdateEyeExpressions change only this character's eyes.
                this.eyesMaterials[i] = this.eyesRenderer[i].materials;
            }
        }

        this.currentInvincibleInvisibleTime = this.invincibleVisibleFlashDuration;
    }

    void Update()
    {
        // && binds tighter than ||, so this reads (player exists and is invincible) or the state
        // is InvincibleOn. The second half keeps the blink running after invincibility ends until
        // it toggles to InvincibleOff, so the art is not left hidden.
        if ((bool)this.attachedPlayer && this.attachedPlayer.controller.IsInvincible() || this.flashing == FlashState.InvincibleOn)
        {
            UpdateInvincibilityFlash();
        }

        // Same grouping as above: the pulse keeps ticking after the counter ends until it lands on
        // CounterOff with the saved materials back.
        if ((bool)this.attachedPlayer && this.attachedPlayer.isCountering || this.flashing == FlashState.CounterOn)
        {
            UpdateCounterFlash();
        }

        // Covers both the hit flash and the charge flash, which share this countdown.
        if (this.timeLeftToFlash > 0.0f)
        {
            UpdateHitFlashing();
        }
        else if (this.flashing == FlashState.Hit)
        {
            // Ends a Hit whose timer is already at or below zero, such as one that landed exactly
            // on 0, which UpdateHitFlashing does not end.
            SetFlashState(FlashState.NotFlashing);
        }

        if (this.eyesRenderer != null && this.eyesRenderer.Length > 0)
        {
            UpdateEyeExpressions();
        }
    }

    void UpdateHitFlashing()
    {
        this.timeLeftToFlash -= Time.deltaTime;

        if (this.timeLeftToFlash < 0.0f)
        {
            SetFlashState(FlashState.NotFlashing);
        }
    }

    void SetFlashState(FlashState a_flashing)
    {
        // Until EquipItems has saved the original materials there is nothing to restore, so only
        // NotFlashing may pass.
        if (a_flashing != FlashState.NotFlashing && this.savedMaterials == null)
        {
            return;
        }

        FlashState oldState = this.flashing;
        this.flashing = a_flashing;

        // Moving between two states that all show the saved materials needs no work, and these
        // states leave the children active, so the toggling below is skipped too.
        if ((this.flashing == FlashState.CounterOff ||
            this.flashing == FlashState.InvincibleOff ||
            this.flashing == FlashState.NotFlashing) &&
            (oldState == FlashState.CounterOff ||
            oldState == FlashState.InvincibleOff ||
            oldState == FlashState.NotFlashing))
        {
            return;    //Flashing state is already off, just leave
        }

        //Make entire childHierarchy of artObject invisible or visible
        bool isNotInvincible = this.flashing != FlashState.InvincibleOn;

        // Runs on every real change, so leaving InvincibleOn for any other state re-enables the
        // children.
        for (int i = 0; i < artObject.transform.childCount; i++)
        {
            artObject.transform.GetChild(i).gameObject.SetActive(isNotInvincible);
        }

        switch (this.flashing)
        {
            case FlashState.CounterOff:
            case FlashState.InvincibleOff:
            case FlashState.NotFlashing:
                // Restores each renderer's original array from savedMaterials, which EquipItems
                // captured while no flash was applied.
                for (int i = 0; i < this.childRenderersForFlashing.Count; i++)
                {
                    this.childRenderersForFlashing[i].sharedMaterials = this.savedMaterials[i];
                }
                break;
            case FlashState.ChargeUp:
                for (int i = 0; i < this.childRenderersForFlashing.Count; i++)
                {
                    // Each slot is overwritten and the array assigned back, so a renderer keeps
                    // its slot count; a renderer with 3 materials shows the charge material 3
                    // times.
                    Material[] mats = this.childRenderersForFlashing[i].sharedMaterials;
                    for (int j = 0; j < mats.Length; j++)
                    {
                        mats[j] = this.onChargeIncreasedMaterial;
                    }
                    this.childRenderersForFlashing[i].sharedMaterials = mats;
                }
                break;
            case FlashState.Hit:
                for (int i = 0; i < this.childRenderersForFlashing.Count; i++)
                {
                    Material[] mats = this.childRenderersForFlashing[i].sharedMaterials;
                    for (int j = 0; j < mats.Length; j++)
                    {
                        mats[j] = this.onHitFlashMaterial;
                    }
                    this.childRenderersForFlashing[i].sharedMaterials = mats;
                }
                break;
            case FlashState.CounterOn:
                for (int i = 0; i < this.childRenderersForFlashing.Count; i++)
                {
                    Material[] mats = this.childRenderersForFlashing[i].sharedMaterials;
                    for (int j = 0; j < mats.Length; j++)
                    {
                        mats[j] = this.counterFlashMaterial;
                    }
                    this.childRenderersForFlashing[i].sharedMaterials = mats;
                }
                break;
            // InvincibleOn lands here: it changes no materials and relies only on the children
            // being hidden above.
            default:
                break;
        }
    }

    /// <summary>
    /// Alternates InvincibleOn, held for invincibleVisibleFlashDuration, with InvincibleOff, held
    /// for invincibleInvisibleFlashDuration. Any other current state, such as Hit, counts as not on
    /// and is replaced by InvincibleOn when the timer runs out.
    /// </summary>
    void UpdateInvincibilityFlash()
    {
        this.currentInvincibleInvisibleTime -= Time.deltaTime;

        if (this.currentInvincibleInvisibleTime <= 0.0f)
        {
            if (this.flashing == FlashState.InvincibleOn)
            {
                this.currentInvincibleInvisibleTime = this.invincibleInvisibleFlashDuration;
                SetFlashState(FlashState.InvincibleOff);
            }
            else
            {
                this.currentInvincibleInvisibleTime = this.invincibleVisibleFlashDuration;
                SetFlashState(FlashState.InvincibleOn);
            }
        }
    }

    /// <summary>
    /// Alternates CounterOn for onCounterFlashGoldTime with CounterOff for
    /// onCounterFlashNormalTime. With 0.1 and 0.2, the art shows the counter material for 0.1 s,
    /// then its own materials for 0.2 s, and repeats. The countdown keeps its leftover value
    /// between counters.
    /// </summary>
    void UpdateCounterFlash()
    {
        this.currentCounterInvisibleTime -= Time.deltaTime;

        if (this.currentCounterInvisibleTime <= 0.0f)
        {
            if (this.flashing == FlashState.CounterOn)
            {
                this.currentCounterInvisibleTime = this.onCounterFlashNormalTime;
                SetFlashState(FlashState.CounterOff);
            }
            else
            {
                this.currentCounterInvisibleTime = this.onCounterFlashGoldTime;
                SetFlashState(FlashState.CounterOn);
            }
        }
    }

    /// <summary>
    /// Guarded so it can also be called from outside Update; eyesAnimController needs at least as
    /// many entries as eyesRenderer.
    /// </summary>
    public void UpdateEyeExpressions()
    {
        if (this.eyesRenderer == null || this.eyesRenderer.Length == 0)
        {
            return;
        }

        for (int i = 0; i < this.eyesMaterials.Length; i++)
        {
            //Snap value to the closest entry in the eye UVs
            Vector2 signedPosition = new Vector2(
                -this.eyesAnimController[i].localPosition.x,
                -this.eyesAnimController[i].localPosition.y);

            // If either component is under 0.01 in size, both are scaled by 100, so (0.005, 0.004)
            // becomes (0.5, 0.4).
            if (Mathf.Abs(signedPosition.x) < 0.01f ||
                Mathf.Abs(signedPosition.y) < 0.01f)
            {
               signedPosition *= 100.0f;
            }

            // Snaps each axis to the nearest multiple of 0.33: (0.5, 0.4) / 0.33 is (1.52, 1.21),
            // which rounds to (2, 1) and comes back as (0.66, 0.33).
            signedPosition /= 0.33f;
            signedPosition = new Vector2(
                Mathf.Round(signedPosition.x),
                Mathf.Round(signedPosition.y));
            signedPosition *= 0.33f;

            // A value must hold for two frames in a row before it is written, and while it stays
            // unchanged it is rewritten every frame.
            if (signedPosition == this.lastFrameEyeUVs[i])
            {
                for (int j = 0; j < this.eyesMaterials[i].Length; j++)
                {
                    if(this.eyesUseUVsDirectly)
                    {
                        this.eyesMaterials[i][j].SetTextureOffset(
                            "_MainTex", signedPosition);
                    }
                    else
                    {
                        // The cast truncates, so a local x of 0.034 gives index 3; in this mode
                        // the snapped value serves only the two-frame check.
                        this.eyesMaterials[i][j].SetTextureOffset(
                          "_MainTex", this.eyeUVs[(int)(this.eyesAnimController[i].localPosition.x * 100)]);
                    }
                }
            }

            this.lastFrameEyeUVs[i] = signedPosition;
        }
    }

    public void SwapMaterial(Material a_innerMat, Material a_outerMat)
    {
        // Assigns shared materials, so the given assets are used directly. blobOuterRenderer is
        // optional and skipped when unset.
        blobInnerRenderer.sharedMaterial = a_innerMat;
        if(blobOuterRenderer != null)
        {
            blobOuterRenderer.sharedMaterial = a_outerMat;
        }
    }

    public void SwapMaterialNPC(Color a_colour)
    {
        // Unlike SwapMaterial, this tints the renderer's own instanced material, so other objects
        // using the same asset keep their colour.
        blobInnerRenderer.material.color = a_colour;
    }

    public void UpdateReticleColor(ReticleColors a_color)
    {
        //Just need to check colour
        if (this.reticleColor != a_color)
        {
            // reticleColor starts as Default, so a first call with Default changes nothing and the
            // material keeps its own colour. reticleMaterial must exist whenever the colour does
            // change.
            this.reticleColor = a_color;

            switch (this.reticleColor)
            {
                case ReticleColors.Default:
                    this.reticleMaterial.color = Color.white;
                    break;
                case ReticleColors.Stronger:
                    this.reticleMaterial.color = Global.settings.playerReticleColorStronger;
                    break;
                case ReticleColors.Weaker:
                    this.reticleMaterial.color = Global.settings.playerReticleColorWeaker;
                    break;
                default:
                    throw new UnityException("Unhandled Reticle Color " + this.reticleColor);
            }
        }
    }

    public void ClearItems()
    {
        // The Unity object test also treats a destroyed artObject as absent.
        if (!this.artObject)
        {
            return;
        }
        // Each locator is optional here and cleared only if set; weaponHierarchy, weaponLocator
        // and the spawned item fields keep their values.
        if (this.artObject.weaponLocator)
        {
            Helpers.RemoveAllChildren(this.artObject.weaponLocator);
        }
        if (this.artObject.leftHandLocator)
        {
            Helpers.RemoveAllChildren(this.artObject.leftHandLocator);
        }
        if (this.artObject.hatLocator)
        {
            Helpers.RemoveAllChildren(this.artObject.hatLocator);
        }
        if (this.artObject.faceLocator)
        {
            Helpers.RemoveAllChildren(this.artObject.faceLocator);
        }
        if (this.artObject.tailLocator)
        {
            Helpers.RemoveAllChildren(this.artObject.tailLocator);
        }
    }

    /// <summary>
    /// Transforms returned by each ArtLocator.EquipItem call; a field keeps its old value when its
    /// slot is later cleared or left empty.
    /// </summary>
    internal Transform spawnedLeftHand;
    internal Transform spawnedHat;
    internal Transform spawnedFace;
    internal Transform spawnedTail;

    public void EquipItems(
        GameObject a_rightHandPrefab, 
        GameObject a_leftHandPrefab, 
        GameObject a_hatPrefab, 
        GameObject a_facePrefab,
        GameObject a_tailPrefab,
        UnlockableWeapon a_weaponInfo,
        UnlockablePrefab a_hatInfo,
        UnlockablePrefab a_faceInfo,
        UnlockablePrefab a_tailInfo)
    {
        // Show the saved materials and the children while equipping, and restore the flash after.
        FlashState previousFlashState = this.flashing;
        // Without this reset, the renderer list and savedMaterials rebuilt at the end could
        // capture flash materials or miss renderers on hidden children.
        SetFlashState(FlashState.NotFlashing);

        // With no weapon info, the weapon and left hand are left as they are. The hat, face and
        // tail slots below are always cleared and refilled.
        if(a_weaponInfo != null)
        {
            if (this.weaponHierarchy != null)
            {
                GameObject.Destroy(this.weaponHierarchy);
            }
            Helpers.RemoveAllChildren(this.artObject.weaponLocator);
            // Parented with worldPositionStays false, so the prefab keeps its own local position,
            // rotation and scale under the locator; its layer is then matched to the locator's.
            this.weaponHierarchy = (GameObject)Instantiate(
                a_rightHandPrefab,
                this.artObject.weaponLocator,
                false);
            Helpers.SetLayerRecursively(this.weaponHierarchy,
                this.artObject.weaponLocator.gameObject.layer);

            this.weaponAnimator = this.weaponHierarchy.GetComponentInChildren<Animator>();
            
            if (this.weaponAnimator == null)
            {
                throw new UnityException(
                    "Could not find Animator component anywhere under weapon prefab '" +
                    this.weaponHierarchy.name +
                    "'");
            }
            else if (PhotonNetwork.isMasterClient && attachedPlayer && attachedPlayer.controller.isBot)
            {
                // A bot on the master client gets AlwaysAnimate, so its weapon keeps animating
                // even when not visible.
                this.weaponAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }

            // GetComponent searches only the root object of the spawned weapon.
            this.weaponLocator = this.weaponHierarchy.GetComponent<WeaponLocator>();
            if (this.weaponLocator == null)
            {
                throw new UnityException(
                    "Could not find Weapon Locator component anywhere under weapon prefab '" +
                    this.weaponHierarchy.name +
                    "'");
            }
            // a_rightHandPrefab is only the holder carrying the WeaponLocator; the weapon item
            // itself comes from a_weaponInfo.weaponPrefab.
            this.weaponLocator.EquipItem(a_weaponInfo.weaponPrefab);
            if(attachedPlayer != null && weaponLocator.weaponArt != null)
            {
                weaponLocator.weaponArt.SetPlayer(this.attachedPlayer.controller);
            }

            // The left hand is cleared whenever weapon info is given and refilled only if that
            // weapon defines a left-hand item. a_leftHandPrefab is the holder and
            // a_weaponInfo.leftHandPrefab is the item.
            Helpers.RemoveAllChildren(this.artObject.leftHandLocator);
            if (a_weaponInfo.leftHandPrefab != null)
            {
                GameObject leftHandGO = (GameObject)Instantiate(
                    a_leftHandPrefab,
                    this.artObject.leftHandLocator,
                    false);
                Helpers.SetLayerRecursively(leftHandGO,
                    this.artObject.leftHandLocator.gameObject.layer);

                ArtLocator leftHand = leftHandGO.GetComponent<ArtLocator>();
                if (leftHand == null)
                {
                    throw new UnityException(
                        "Could not find Art Locator component anywhere under left hand prefab '" +
                        leftHandGO.name +
                        "'");
                }
                this.spawnedLeftHand = leftHand.EquipItem(a_weaponInfo.leftHandPrefab);
            }
        }

        // Clearing comes before the null check, so a null hat prefab removes the current hat.
        // Whenever a_hatPrefab is set, a_hatInfo is read and must not be null.
        Helpers.RemoveAllChildren(this.artObject.hatLocator);
        if (a_hatPrefab != null && a_hatInfo.prefab != null)
        {
            GameObject hat = (GameObject)Instantiate(
                a_hatPrefab,
                this.artObject.hatLocator,
                false);
            Helpers.SetLayerRecursively(hat,
                this.artObject.hatLocator.gameObject.layer);

            ArtLocator leftHand = hat.GetComponent<ArtLocator>();
            if (leftHand == null)
            {
                throw new UnityException(
                    "Could not find Art Locator component anywhere under hat prefab '" +
                    hat.name +
                    "'");
            }
            this.spawnedHat = leftHand.EquipItem(a_hatInfo.prefab);


        }

        Helpers.RemoveAllChildren(this.artObject.faceLocator);
        if (a_facePrefab != null && a_faceInfo.prefab != null)
        {
            GameObject faceGO = (GameObject)Instantiate(
                a_facePrefab,
                this.artObject.faceLocator,
                false);
            Helpers.SetLayerRecursively(faceGO,
                this.artObject.faceLocator.gameObject.layer);

            ArtLocator face = faceGO.GetComponent<ArtLocator>();
            if (face == null)
            {
                throw new UnityException(
                    "Could not find Art Locator component anywhere under face prefab '" +
                    faceGO.name +
                    "'");
            }
            this.spawnedFace = face.EquipItem(a_faceInfo.prefab);
        }

        // The tail slot follows the same clear-then-spawn order, and its spawned holder must carry
        // an ArtLocator.
        Helpers.RemoveAllChildren(this.artObject.tailLocator);
        if (a_tailPrefab != null && a_tailInfo.prefab != null)
        {
            GameObject tail = (GameObject)Instantiate(
                a_tailPrefab,
                this.artObject.tailLocator,
                false);
            Helpers.SetLayerRecursively(tail,
                this.artObject.tailLocator.gameObject.layer);

            ArtLocator leftHand = tail.GetComponent<ArtLocator>();
            if (leftHand == null)
            {
                throw new UnityException(
                    "Could not find Weapon Locator component anywhere under tail prefab '" +
                    tail.name +
                    "'");
            }
            this.spawnedTail = leftHand.EquipItem(a_tailInfo.prefab);
        }

        //Only parent requires flashing materials
        if(this.attachedPlayer != null)
        {
            this.childRenderersForFlashing = 
                new List<Renderer>(GetComponentsInChildren<Renderer>());
            for (int i = 0; i < this.childRenderersForFlashing.Count; i++)
            {
                Renderer rend = this.childRenderersForFlashing[i];

                for (int j = 0; j < this.renderersToNotFlashOnHit.Length; j++)
                {
                    if (this.renderersToNotFlashOnHit[j] == rend ||
                        rend is ParticleSystemRenderer)
                    {
                        // RemoveAt shifts later entries down, so i is stepped back to test the
                        // renderer that moved into this index.
                        this.childRenderersForFlashing.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }

            // Built right after the list so savedMaterials[i] always belongs to
            // childRenderersForFlashing[i]; SetFlashState relies on both having the same count.
            this.savedMaterials = new Material[this.childRenderersForFlashing.Count][];
            for (int i = 0; i < this.savedMaterials.Length; i++)
            {
                this.savedMaterials[i] = this.childRenderersForFlashing[i].sharedMaterials;
            }

            // Reapplies the flash that was showing before equipping, now across the new renderers
            // too; a Hit still counting down shows on a new hat as well. Without a player, the
            // state stays NotFlashing.
            SetFlashState(previousFlashState);
        }
    }

    #region Animation
    /// <summary>
    /// The weapon trigger needs weaponAnimator, which only EquipItems sets; a null or empty name
    /// skips it.
    /// </summary>
    public void SetAnimTrigger(string a_triggerName, string a_weaponTriggerName = null)
    {
        this.artObject.playerAnimator.SetTrigger(a_triggerName);
        if (!string.IsNullOrEmpty(a_weaponTriggerName))
        {
            this.weaponAnimator.SetTrigger(a_weaponTriggerName);
        }
    }

    public void ResetAnimTrigger(string a_triggerName)
    {
        this.artObject.playerAnimator.ResetTrigger(a_triggerName);
    }

    public void SetAnimBool(string a_triggerName, bool a_value)
    {
        this.artObject.playerAnimator.SetBool(a_triggerName, a_value);
    }

    public void SetMoveSpeed(bool a_isRunning)
    {
        // The animator float takes only two values: 1 when running and 0 otherwise.
        this.artObject.playerAnimator.SetFloat("MoveSpeed", a_isRunning ? 1.0f : 0.0f);
    }
    #endregion

    public void OnHit()
    {
        // Starts the hit material only when no timed flash is running. A hit during a hit or
        // charge flash keeps the current material and just restarts the countdown.
        if (this.timeLeftToFlash <= 0.0f)
        {
            SetFlashState(FlashState.Hit);
        }
        this.timeLeftToFlash = onHitFlashDuration;
    }

    public void OnChargeIncreased()
    {
        // Same rule as OnHit, with onChargeIncreasedFlashDuration as the new countdown.
        if (this.timeLeftToFlash <= 0.0f)
        {
            SetFlashState(FlashState.ChargeUp);
        }
        timeLeftToFlash = onChargeIncreasedFlashDuration;
    }

    public void SpawnDeathParticles(UnlockableColour a_colour = null)
    {
        SpawnColouredParticle(this.deathPFXPrefab, a_colour);
    }

    /// <summary>
    /// Static, so every ArtContainer shares one pool per prefab name, and two different prefabs
    /// with the same name draw from the same pool.
    /// </summary>
    private static Dictionary<string, RecycleStack> pfxPools = new Dictionary<string, RecycleStack>();

    public void SpawnColouredParticle(
        GameObject a_pfxPrefab, UnlockableColour a_colour)
    {
        if (a_pfxPrefab != null)
        {
            // Recycling.
            if (!pfxPools.ContainsKey(a_pfxPrefab.name))
            {
                pfxPools.Add(a_pfxPrefab.name, new RecycleStack());
            }

            // This will recycle an unused pfx object if one is available, or instantiate a new one.
            RecycleStack pfxPool = pfxPools[a_pfxPrefab.name];
            GameObject pfx = pfxPool.RetrieveOrCreate(a_pfxPrefab, true);

            // Set pfx position and scale.
            pfx.transform.position = this.transform.position;
            // Scale follows the player; without a player, the retrieved object keeps whatever
            // scale it already had.
            if (attachedPlayer)
            {
                pfx.transform.localScale = attachedPlayer.transform.localScale;
            }

            // Setup colours and return to recycle pool when complete, or destroy if failed.
            ColourBasedOnBlob colourBasedOnBlob = pfx.GetComponent<ColourBasedOnBlob>();
            if (a_colour != null && colourBasedOnBlob != null)
            {
                colourBasedOnBlob.Init(
                    a_colour.innerMaterial,
                    a_colour.outerMaterial,
                    a_colour.pfxColourMin,
                    a_colour.pfxColourMax,
                    pfxPool);
            }
            else
            {
                // With no colour or no ColourBasedOnBlob component, the effect is destroyed after
                // 10 seconds instead of being given the pool.
                Destroy(pfx, 10.0f);
            }

            // Setup gravity.
            PFXGravityBasedOnScale pfxGravityBasedOnScale = pfx.GetComponent<PFXGravityBasedOnScale>();
            if (pfxGravityBasedOnScale != null)
            {
                pfxGravityBasedOnScale.Init();
            }
        }
    }

    private void DeathAnimationComplete()
    {
        // Looks up the Player on the parent again rather than using attachedPlayer, so that parent
        // must have one.
        base.transform.parent.GetComponent<Player>().OnDeathAnimationComplete();
    }


}
