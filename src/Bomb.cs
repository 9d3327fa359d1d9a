/*
 * Drives a networked thrown bomb. The root moves along its forward axis at a fixed speed. A child
 * object follows a height curve, the shadow shrinks, and an impact indicator scales and fades in.
 * Once the travelled distance passes the configured throw distance, the bomb explodes. The thrower
 * index and damage arrive through the Photon instantiation data. On explosion the master client
 * damages bots in range, and each client checks its own locally controlled player. The object is
 * then hidden at once and network-destroyed by its owner after a delay.
 */
using UnityEngine;

public class Bomb : Photon.MonoBehaviour
{
    #region Inspector Variables
    [SerializeField, HeaderAttribute("Hierarchy")]
    private Transform                           bombHierarchy;
    [SerializeField]
    private Transform                           shadowHierarchy;
    [SerializeField]
    private Transform                           scalingIndicatorHierarchy;
    /// <summary>
    /// Maps the normalized travel distance (0 at launch, 1 at the target distance) to the impact
    /// indicator's uniform scale.
    /// </summary>
    [SerializeField]
    private AnimationCurve                      scalingAnimCurve;
    [SerializeField]
    private SpriteRenderer[]                    fadingIndicatorRenderers;
    [SerializeField]
    private Transform[]                         iconHierarchies;
    [SerializeField]
    private Vector3                             iconRotation;
    /// <summary>
    /// Refreshed once in Awake with whether the thrower is friendly to the local player; not
    /// updated later.
    /// </summary>
    [SerializeField]
    private ColourBasedOnFriendly[]             colorsBasedOnFriendly;

    [SerializeField, HeaderAttribute("Movement")]
    private AnimationCurve                      throwAnimCurve;

    [SerializeField, HeaderAttribute("PFX")]
    private GameObject                          castPFX;
    [SerializeField]
    private GameObject                          destroyPFX;

    /// <summary>
    /// Fraction of the shadow's scale lost when the height curve reads 1. For example, 0.5 halves
    /// the shadow at the top of the arc.
    /// </summary>
    [SerializeField]
    private float                               shadowScaleMult                 = 0.5f;
    #endregion

    /// <summary>
    /// Controller index taken from instantiation data slot 0 and resolved to thrower and teamID in
    /// Awake.
    /// </summary>
    private int                                 ownerID;
    private int                                 teamID;
    private int                                 damage;
    private float                               throwSpeed;
    private float                               distanceTravelled;
    private float                               damageRadius;
    private Color                               fadeColor;
    /// <summary>
    /// Reused every frame. Only y is written, so x and z stay zero and the child stays directly
    /// above the root.
    /// </summary>
    private Vector3                             childBombPos                    = Vector3.zero;
    private Controller                          thrower;

    private readonly Vector3                    vec3One                         = Vector3.one;

    /// <summary>
    /// These defaults are overwritten in Awake from the BombHeight, BombDistance and BombDuration
    /// variables.
    /// </summary>
    private float                               throwHeight                     = 2f;
    private float                               throwDistance                   = 6f;
    private float                               throwDuration                   = 1f;

    #region Awake
    private void Awake()
    {
        throwHeight = Variables.GetFloat("BombHeight");
        throwDistance = Variables.GetFloat("BombDistance");
        throwDuration = Variables.GetFloat("BombDuration");

        // Slot 0 must hold the thrower's controller index and slot 1 the damage, applied later as
        // a percentage of each target's max health.
        ownerID             = (int)photonView.instantiationData[0];
        thrower             = Controller.GetControllerFromIndex(ownerID);
        teamID              = thrower.team;

        damage              = (int)photonView.instantiationData[1];
        distanceTravelled   = 0;
        // For example, BombDistance 6 and BombDuration 1 give 6 units per second, so the bomb
        // explodes just after one second of travel.
        throwSpeed          = throwDistance / throwDuration;

        //! Face icons towards the camera.
        for (int i = 0; i < iconHierarchies.Length; i++)
        {
            // Every icon gets the same world rotation, set once here.
            iconHierarchies[i].rotation = Quaternion.Euler(iconRotation);
        }

        // Throws when there is no SphereCollider. Its radius is taken as the damage radius for
        // both the grid query and the local distance check.
        SphereCollider collider = GetComponent<SphereCollider>();
        if (collider == null)
        {
            throw new UnityException("Sphere Collider component not found on " + Helpers.GetFullName(transform));
        }

        damageRadius = collider.radius;

        for (int i = 0; i < colorsBasedOnFriendly.Length; ++i)
        {
            colorsBasedOnFriendly[i].Refresh(thrower.IsFriendlyToLocalPlayer());
        }

        // Requires at least one fading renderer. Its RGB is reused for all of them, and only the
        // alpha changes each frame.
        fadeColor = fadingIndicatorRenderers[0].color;
        // Runs one Update step immediately so the arc, shadow, indicator and fade are set before
        // the first render. This step also advances the bomb by one Time.deltaTime.
        Update();
    }
    #endregion

    #region Start
    private void Start()
    {
        // A local human thrower hears the throw at their controlled player's position. Bots and
        // remote throwers use the NPC variant at the controller's transform.
        if (thrower.isMine && !thrower.isBot)
        {
            AudioController.Play("Pickup_Grenade_Throw", thrower.controlledPlayer.position); 
        }
        else
        {
            AudioController.Play("Pickup_Grenade_Throw_NPC", thrower.transform.position);
        }

        if (castPFX != null)
        {
            Instantiate(castPFX, transform.position, transform.rotation);
        }
    }
    #endregion

    #region OnDisable
    /// <summary>
    /// Explode deactivates the object, so this spawns the destroy particles at the explosion point.
    /// Any other disable also spawns them.
    /// </summary>
    private void OnDisable()
    {
        if (destroyPFX != null)
        {
            Instantiate(destroyPFX, transform.position, transform.rotation);
        }
    }
    #endregion

    #region Update
    private void Update()
    {
        float distanceToMove = throwSpeed * Time.deltaTime;
        transform.position += transform.forward * distanceToMove;

        distanceTravelled += distanceToMove;
        // 0 at launch and 1 at throwDistance. For example, 3 of 6 units travelled gives 0.5, which
        // drives every curve and the fade below.
        float normalizedDistanceTravelled = distanceTravelled / throwDistance;
        
        //! Position child Bomb.
        float bombHeightNormalized = throwAnimCurve.Evaluate(normalizedDistanceTravelled);

        // Height is throwHeight times the curve value. For example, height 2 and a curve value of
        // 0.8 lift the child to 1.6.
        childBombPos.y = throwHeight * bombHeightNormalized;
        bombHierarchy.transform.localPosition = childBombPos;

        //! Shrink Shadow.
        float scalingMultiplier = 1.0f - bombHeightNormalized * shadowScaleMult;
        // For example, a curve value of 1 with shadowScaleMult 0.5 gives a scale of 0.5; at height
        // 0 the shadow is full size.
        shadowHierarchy.localScale = vec3One * scalingMultiplier;

        //! Impact Indicator Scaling.
        scalingIndicatorHierarchy.localScale = vec3One * scalingAnimCurve.Evaluate(normalizedDistanceTravelled);;

        //! Fade.
        fadeColor.a = normalizedDistanceTravelled;

        // Alpha equals the normalized distance, so the indicator is invisible at launch and fully
        // opaque at impact.
        for (int i = 0; i < fadingIndicatorRenderers.Length; i++)
        {
            fadingIndicatorRenderers[i].color = fadeColor;
        }
        
        // Strict greater-than, so the bomb explodes on the first frame past the target distance.
        // Explode deactivates the object, which stops Update, so it runs once.
        if (normalizedDistanceTravelled > 1.0f)
        {
            Explode();
        }
    }
    #endregion

    #region Explode
    private void Explode()
    {
        Vector3 position = transform.position;
        CameraShake.instance.StartCameraShakeAtPosition("Bomb", position);

        PlayerController localController = PlayerController.localInstance;

        // the master client checks to see which bots are within range and does damage on their behalf
        if (PhotonNetwork.isMasterClient)
        {
            // Master client only. The local PlayerController's radiusCheckResults list is the
            // scratch buffer the grid query fills. Only PLAYER entities are requested, and each is
            // cast to Player.
            LevelManager.GetEntitiesInRadiusOfPosition(position, damageRadius, LevelManager.GridEntities.PLAYER, ref localController.radiusCheckResults);
            
            byte numberKilled = 0;
            for (int i = 0; i < localController.radiusCheckResults.Count; i++)
            {
                Player player = localController.radiusCheckResults[i] as Player;
                // Only bots are damaged here; human players are handled by their own clients
                // below. Teammates are skipped only when teams are enabled. The thrower and
                // already dead players are always skipped.
                if (!player.controller.isBot)
                {
                    continue;
                }

                if (player.controller.team == teamID && GameModeManager.instance.teamsEnabled)
                {
                    continue;
                }

                if (player.controller == thrower)
                {
                    continue;
                }

                if (player.isDead)
                {
                    continue;
                }

                float maxHealth = player.maxHealth;
                // Damage is a percentage of max health. For example, damage 25 on a bot with 200
                // max health deals 50.
                player.TakeDamage(maxHealth * damage * 0.01f, thrower, Player.DamageTypes.Bomb);

                // Counts bots brought to zero health by this hit; bots that were already dead were
                // skipped above.
                if (player.health <= 0)
                {
                    // just killed them so add to total number of kills
                    numberKilled += 1;
                }
            }

            // is bomb is player thrown...
            if (thrower is PlayerController)
            {
                // ...check for a bomb kill medal
                for (int i = 0; i < MedalTypesStats.stats.Length; ++i)
                {
                    // Uses the first KillMultipleWithBomb entry whose Value1 the kill count
                    // reaches, for example Value1 3 with 3 kills. It asks the thrower's owning
                    // client by RPC to check the medal, and break limits this to one RPC.
                    if (MedalTypesStats.stats[i].MedalType != MedalTypes.KillMultipleWithBomb)
                    {
                        continue;
                    }

                    if (numberKilled >= MedalTypesStats.stats[i].Value1)
                    {
                        thrower.pv.RPC("RpcCheckForBombKillMedal", thrower.pv.owner, numberKilled);
                        break;
                    }
                }
            }
        }

        // Runs on every client, including the master, for its own player. A thrower never hits
        // themselves, and a teammate is hit only when teams are disabled.
        if (localController != thrower)
        {
            if (localController.team != teamID || !GameModeManager.instance.teamsEnabled)
            {
                if (localController.controlledPlayer != null)
                {
                    CheckForHittingPlayer(localController.controlledPlayer, thrower, damageRadius * damageRadius);
                }
            }
        }
       
        // The explosion sound variant follows the same local-human versus NPC split as the throw
        // sound in Start.
        if (thrower != null && (thrower.isMine == true && thrower.isBot == false))
        {
            AudioController.Play("Pickup_Grenade_Explode", position);               
        }
        else
        {
            AudioController.Play("Pickup_Grenade_Explode_NPC", position);
        }
       
        // Hiding stops Update and fires OnDisable's particles at once. Only the owning client
        // issues the network destroy, five seconds later.
        gameObject.SetActive(false);
        if (photonView.isMine)
        {
            DelayedDestroyManager.instance.NetworkDestroyAfterDelay(gameObject, 5f);
        }
    }
    #endregion

    #region CheckForHittingPlayer
    /// <summary>
    /// Hits when the squared distance from the bomb root is strictly below a_radiusSqr. For
    /// example, radius 2 gives 4: a player 1.9 units away (3.61) is hit, one exactly 2 away is not.
    /// </summary>
    private void CheckForHittingPlayer(Player a_player, Controller a_owningController, float a_radiusSqr)
	{
        // if in radius, apply damage
        if ((a_player.transform.position - transform.position).sqrMagnitude < a_radiusSqr)
        {
            float maxHealth = a_player.maxHealth;
            a_player.TakeDamage(maxHealth * damage * 0.01f, a_owningController, Player.DamageTypes.Bomb);
        }
    }
    #endregion

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {}
}
