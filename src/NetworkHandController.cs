/*
 * Mirrors one VR hand of a player across the network. The owner reads its local hand controller,
 * grabber and lightgun state, and sends show-hand, lightgun mode and collision flags to the server
 * through commands. SyncVar hooks then apply those flags on each peer. The server moves a collider
 * rigidbody after the hand and switches its colliders on or off as the collision flag changes.
 * Remote copies show or hide the hand children and load, show or hide the lightgun model. When the
 * owner reports VR as off, the hook strips physics and network animation.
 */
using Mirror;
using System.Collections;
using UnityEngine;

[SelectionBase]
public class NetworkHandController : NetworkBehaviour
{
    /// <summary>
    /// Cast to int to index HandController.HandControllers and HandGrabber.HandGrabbers.
    /// </summary>
    [SerializeField] HandType handType;
    [SerializeField] Transform hand;
    [SerializeField] Rigidbody collidersRigidbody;
    [SerializeField] FlexNetworkTransform flex;
    [SerializeField] FlexNetworkAnimator networkAnimator;
    [SerializeField] FlexNetworkTransform lightGunFlex;
    [SerializeField] Transform lightgunGrip;

    NetworkPlayer networkPlayer;

    HandController handController;
    HandGrabber handGrabber;

    /// <summary>
    /// Collected including inactive objects, so colliders disabled later can still be re-enabled.
    /// </summary>
    Collider[] colliders;

    [SyncVar] bool isColliding;
    /// <summary>
    /// Server-only record of the last applied collision state, so collider changes run only on
    /// transitions.
    /// </summary>
    bool collisionEnabled;

    [SyncVar(hook = nameof(OnVREnabledChanged))]
    private bool VREnabled = true;
    [SyncVar(hook = nameof(OnShowHandChanged))]
    bool showHand;
    [SyncVar(hook = nameof(OnLightgunModeChanged))]
    int lightgunMode;

    Lightgun lightgun;
    LightgunController lightgunController;

    void Awake()
    {
        networkPlayer = GetComponent<NetworkPlayer>();
        colliders = collidersRigidbody.GetComponentsInChildren<Collider>(true);
    }

    public override void OnStartAuthority()
    {
        CmdSetVREnabled(PlayerVRSetup.VREnabled);
    }

    void Update()
    {
        // Remote copies of a non-VR player do nothing more; the owner always continues.
        if (!hasAuthority && !VREnabled)
        {
            return;
        }

        // Only the y component is compared before copying the player's whole scale.
        if (hand.parent.localScale.y != networkPlayer.Scale.y)
        {
            hand.parent.localScale = networkPlayer.Scale;
        }

        if (hasAuthority && PlayerVRSetup.VREnabled)
        {
            // Looked up once, on the first authoritative frame, from the local hand arrays by
            // handType.
            if (handController == null)
            {
                handController = HandController.HandControllers[(int)handType];
                handGrabber = HandGrabber.HandGrabbers[(int)handType];
                networkAnimator.animator = handController.Animator;
                flex.TargetTransform = networkAnimator.animator.transform;
                lightgunController = handController.GetComponentInChildren<LightgunController>(true);
            }
            int localLightgunMode = lightgunController.LightgunMode;

            if (localLightgunMode > 0 && lightGunFlex.TargetTransform != lightgunController.LightgunGrip)
            {
                lightGunFlex.TargetTransform = lightgunController.LightgunGrip;
            }

            if (localLightgunMode != lightgunMode)
            {
                CmdSetLightgunMode(localLightgunMode);
            }

            // The hand is shown only with no lightgun, no hide request from the input manager, and
            // nothing grabbed.
            bool localShowHand = localLightgunMode == 0 && !ActiveInputManager.ShouldHideHand && handGrabber.GrabbedObject == null;

            if (showHand != localShowHand)
            {
                CmdSetShowHand(localShowHand);
            }

            // The owner sends its hand's collision; on the host the command sets it at once.
            if (isColliding != handController.IsColliding)
            {
                CmdSetIsColliding(handController.IsColliding);
            }
        }

        if (isServer)
        {
            if (collisionEnabled != isColliding)
            {
                collisionEnabled = isColliding;

                if (collisionEnabled)
                {
                    // A pending disable is stopped first, so it cannot switch colliders off after
                    // they are re-enabled. The coroutine is started and stopped by the same name.
                    StopCoroutine(nameof(DisableColliders));
                    foreach (Collider collider in colliders)
                    {
                        collider.enabled = true;
                        collider.isTrigger = false;
                    }
                }
                else
                {
                    StartCoroutine(nameof(DisableColliders));
                }
            }
        }
    }

    /// <summary>
    /// Skipped when collidersRigidbody has been destroyed by the VR-disabled hook.
    /// </summary>
    void FixedUpdate()
    {
        if (isServer && VREnabled)
        {
            if (collidersRigidbody)
            {
                collidersRigidbody.MovePosition(hand.position);
                collidersRigidbody.MoveRotation(hand.rotation);
            }
        }
    }

    [Command]
    void CmdSetIsColliding(bool isColliding)
    {
        this.isColliding = isColliding;
    }

    /// <summary>
    /// Flips isTrigger twice over two fixed steps, e.g. false to true to false, then disables all
    /// colliders and resets isTrigger to false.
    /// </summary>
    IEnumerator DisableColliders()
    {
        for (int i = 0; i < 2; i++)
        {
            foreach (Collider col in colliders)
            {
                col.isTrigger = !col.isTrigger;
            }
            yield return new WaitForFixedUpdate();
        }

        foreach (Collider collider in colliders)
        {
            collider.enabled = false;
            collider.isTrigger = false;
        }
    }

    [Command]
    void CmdSetVREnabled(bool VREnabled)
    {
        this.VREnabled = VREnabled;
    }

    void OnVREnabledChanged(bool oldValue, bool vrEnabled)
    {
        if (!vrEnabled)
        {
            Destroy(collidersRigidbody);
            networkAnimator.enabled = false;
            flex.enabled = false;
            lightGunFlex.enabled = false;
        }
    }

    [Command] void CmdSetShowHand(bool showHand) => this.showHand = showHand;

    void OnShowHandChanged(bool oldValue, bool showHand)
    {
        // Network animation runs only while the hand is shown.
        networkAnimator.enabled = showHand;

        // The owner's hand children are left alone.
        if (!hasAuthority)
        {
            foreach (Transform child in hand)
            {
                child.gameObject.SetActive(showHand);
            }
        }
    }

    [Command]
    void CmdSetLightgunMode(int mode)
    {
        lightgunMode = mode;
    }

    void OnLightgunModeChanged(int oldMode, int lightgunMode)
    {
        this.lightgunMode = lightgunMode;

        if (hasAuthority)
        {
            // Don't load lightgun on owner to get around input focus issues on Vive
            return;
        }

        // Mode 0 only hides the lightgun, keeping it for reuse.
        if (lightgunMode == 0 && lightgun)
        {
            lightgun.gameObject.SetActive(false);
        }

        if (lightgunMode > 0)
        {
            // The same id reactivates the existing model instead of loading it again.
            if (lightgun && lightgun.id == lightgunMode)
            {
                lightgun.gameObject.SetActive(true);
            }
            else
            {
                // A different id replaces the old model with a new one loaded under the flex
                // target. The target is then moved to the lightgunGrip pose.
                Destroy(lightgun?.gameObject);
                lightgun = Lightgun.Load(lightgunMode, lightGunFlex.TargetTransform);
                lightgun.SnapGrip(lightGunFlex.TargetTransform);
                lightGunFlex.TargetTransform.position = lightgunGrip.position;
                lightGunFlex.TargetTransform.rotation = lightgunGrip.rotation;
            }
        }
    }
}
