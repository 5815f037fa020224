/*
 * For the local player in immersive mode, PlayerStart swaps the third-person controller for an XR
 * rig. It destroys the desktop camera, character controllers and body appearance. It moves the
 * main camera under a head-tracked "TrackingRoot" and builds tracked hands with models and a
 * left-hand tablet. It wires an InteractorSelector between an interact object and a teleport ray,
 * and adds teleport, snap-turn and continuous-move providers behind one mediator. Each frame,
 * PlayerUpdate turns the player root to match the camera's horizontal heading while
 * counter-rotating the tracking root. Non-immersive clients skip both.
 */
using System.Collections.Generic;
using MADT.PlayerController;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.Inputs;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Movement;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Turning;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Interactors.Visuals;

public class WinstonWolfe: TelroRiaBehaviour {

    /// <summary>
    /// Destroyed in immersive mode so the local player's third-person body is not drawn.
    /// </summary>
    [SerializeField] private GameObject virtualBodyAppearance;
    /// <summary>
    /// Handed to the InputActionManager, which manages enabling the actions in this asset.
    /// </summary>
    [SerializeField] private InputActionAsset inputActions;
    /// <summary>
    /// Head pose and tracking-state inputs that drive the main camera's TrackedPoseDriver.
    /// </summary>
    [SerializeField] private InputActionProperty headPositionAction;
    [SerializeField] private InputActionProperty headRotationAction;
    [SerializeField] private InputActionProperty headTrackingState;
    /// <summary>
    /// Right-hand pose inputs for the right controller object.
    /// </summary>
    [SerializeField] private InputActionProperty rightHandPositionAction;
    [SerializeField] private InputActionProperty rightHandRotationAction;
    [SerializeField] private InputActionProperty rightHandTrackingState;
    /// <summary>
    /// Left-hand pose inputs for the left controller object, which also carries the tablet.
    /// </summary>
    [SerializeField] private InputActionProperty leftHandPositionAction;
    [SerializeField] private InputActionProperty leftHandRotationAction;
    [SerializeField] private InputActionProperty leftHandTrackingState;
    /// <summary>
    /// Right-hand turn, move and teleport inputs. The teleport action both switches the selector to
    /// the teleport ray and is that ray's select input.
    /// </summary>
    [SerializeField] private InputActionProperty rightHandTurnAction;
    [SerializeField] private InputActionProperty rightHandMoveAction;
    [SerializeField] private InputActionProperty rightHandTeleportAction;

    /// <summary>
    /// Created in PlayerStart and parent of the camera and both hands; PlayerUpdate rotates it. It
    /// is only created in immersive mode, and PlayerUpdate returns early otherwise.
    /// </summary>
    private GameObject cameraOffset;

    protected override void CommonAwake() {
    }

    protected override void ServerAwake() {
    }

    protected override void PlayerAwake() {
    }

    protected override void AvatarAwake() {
    }

    protected override void CommonStart() {
    }

    protected override void ServerStart() {
    }

    protected override void PlayerStart() {

        // Returns before any teardown, so non-immersive players keep the third-person controller.
        if (!ClientServices.Get().immersive)
            return;

            // Disable MADT third person controller
        Destroy(GetComponentInChildren<MADTPSControllerV5Camera>().gameObject);
        // Destroy completes at the end of the current frame, so these components are gone before
        // the next update cycle.
        Destroy(GetComponent<TelroRiaCharacterController>());
        Destroy(GetComponent<TelroRiaVirtualBodyBehaviourController>());
        Destroy(GetComponent<MotionCommander>());
        Destroy(virtualBodyAppearance);

        // Setup XR controls for Player avatar
        var inputActionManager = this.gameObject.AddComponent<InputActionManager>();
        // Replaces any existing asset list with just this one asset.
        inputActionManager.actionAssets = new List<InputActionAsset>();
        inputActionManager.actionAssets.Add(inputActions);

        // Create camera track object and move main camera
        cameraOffset = new GameObject("TrackingRoot");
        // Parenting to the player means moving or turning the player carries the camera and hands
        // with it.
        cameraOffset.transform.parent = this.transform;
        // The camera's tracked pose then becomes local to TrackingRoot rather than to the world.
        Camera.main.transform.parent = cameraOffset.transform;

        var cameraTrack = Camera.main.gameObject.AddComponent<TrackedPoseDriver>();
        // Each action is enabled before it is assigned, so the pose driver gets values even if it
        // does not enable the action itself.
        headPositionAction.action.Enable();
        cameraTrack.positionInput = headPositionAction;

        headRotationAction.action.Enable();
        cameraTrack.rotationInput = headRotationAction;

        headTrackingState.action.Enable();
        cameraTrack.trackingStateInput = headTrackingState;

        // Create XROrigin to configure main camera post processing
        var xrOrigin = this.gameObject.AddComponent<XROrigin>();
        xrOrigin.Camera = Camera.main;
        // TrackingRoot is the floor offset object. XROrigin sets its height, using the 1.76 m
        // camera offset when tracking is device-relative rather than floor-relative.
        xrOrigin.CameraYOffset = 1.76f;
        xrOrigin.CameraFloorOffsetObject = cameraOffset;
        xrOrigin.Origin = this.gameObject;
        xrOrigin.RequestedTrackingOriginMode = XROrigin.TrackingOriginMode.Floor;

        // Add controller for laser pointer / teleport (from right hand controller)
        GameObject rightHandController = new GameObject("RightHandController");
        // Hands sit beside the camera under TrackingRoot, so head and controller poses share one
        // tracking space.
        rightHandController.transform.parent = cameraOffset.transform;

        GameObject rightInteractors = new GameObject("RightHandInteractors");
        rightInteractors.transform.parent = rightHandController.transform;

        GameObject rightHandPivot = new GameObject("RightHandPivot");
        rightHandPivot.transform.parent = rightHandController.transform;

        GameObject rightHands = new GameObject("RightHandModel");
        rightHands.transform.parent = rightHandPivot.transform;

        // Resources.Load returns null if no "RightHand" asset exists, and the Instantiate call
        // below then fails.
        var rightHandDevice = Resources.Load<GameObject>("RightHand");
        GameObject.Instantiate(rightHandDevice, rightHands.transform);

        // Rolls only the pivot and the hand model beneath it by -90°. The interactors hang
        // directly from the controller and keep its unrolled aim.
        rightHandPivot.transform.localRotation = Quaternion.AngleAxis(-90, rightHandPivot.transform.forward);

        var rightHandTrack = rightHandController.AddComponent<TrackedPoseDriver>();
        rightHandPositionAction.action.Enable();
        rightHandTrack.positionInput = rightHandPositionAction;

        rightHandRotationAction.action.Enable();
        rightHandTrack.rotationInput = rightHandRotationAction;

        rightHandTrackingState.action.Enable();
        rightHandTrack.trackingStateInput = rightHandTrackingState;

        // Add controller for virtual color wheel (from left hand controller)
        GameObject leftHandController = new GameObject("LeftHandController");
        leftHandController.transform.parent = cameraOffset.transform;

        GameObject leftHandPivot = new GameObject("LeftHandPivot");
        leftHandPivot.transform.parent = leftHandController.transform;

        GameObject leftHands = new GameObject("LeftHandModel");
        leftHands.transform.parent = leftHandPivot.transform;

        var leftHandDevice = Resources.Load<GameObject>("LeftHand");
        GameObject.Instantiate(leftHandDevice, leftHands.transform);

        // Mirrors the right hand's roll with +90° for the left model.
        leftHandPivot.transform.localRotation = Quaternion.AngleAxis(90, leftHandPivot.transform.forward);
        var leftHandTrack = leftHandController.AddComponent<TrackedPoseDriver>();
        leftHandPositionAction.action.Enable();
        leftHandTrack.positionInput = leftHandPositionAction;

        leftHandRotationAction.action.Enable();
        leftHandTrack.rotationInput = leftHandRotationAction;

        leftHandTrackingState.action.Enable();
        leftHandTrack.trackingStateInput = leftHandTrackingState;

        // Add a tablet to the left hand for the virtual color wheel
        GameObject tabletPivot = new GameObject("TabletPivot");
        // The tablet hangs from the left pivot, so it follows the left hand's roll.
        tabletPivot.transform.parent = leftHandPivot.transform;

        var tabletDevice = Resources.Load<GameObject>("Tablet/tablet");
        var tablet = GameObject.Instantiate(tabletDevice, tabletPivot.transform);

        // Resets the prefab's own transform so placement comes only from tabletPivot, which is
        // posed further down.
        tablet.transform.localPosition = Vector3.zero;
        tablet.transform.localRotation = Quaternion.identity;
        tablet.transform.localScale = Vector3.one;

        // Activate the ray interactor by press on the right hand thumbstick
        GameObject interactInteractor = new GameObject("InteractInteractor");
        interactInteractor.transform.parent = rightInteractors.transform;

        GameObject teleportInteractor = new GameObject("TeleportInteractor");
        teleportInteractor.transform.parent = rightInteractors.transform;
        // Offsets and tilts the ray origin slightly from the controller's center.
        teleportInteractor.transform.localPosition = new Vector3(0.03f, -0.015f, 0f);
        teleportInteractor.transform.localRotation = Quaternion.Euler(13, -15, 0);
        teleportInteractor.transform.localScale = Vector3.one;

        // InteractorSelector's Start looks up the XRRayInteractor on the teleport object. Start
        // runs after this method returns, by which time that component has been added below.
        InteractorSelector interactorSelector = rightInteractors.AddComponent<InteractorSelector>();
        interactorSelector.primaryInteractor = interactInteractor;
        interactorSelector.secondaryInteractor = teleportInteractor;
        interactorSelector.secondaryInteractorSelector = rightHandTeleportAction.reference;        

        // Position the child model in the wrist controller as friendly as possible
        tabletPivot.transform.localPosition = new Vector3(-0.037f, -0.164f, 0.127f);
        tabletPivot.transform.localRotation = Quaternion.Euler(-113.03f, -37.901f, 17.059f);
        tabletPivot.transform.localScale = new Vector3(0.015f, 0.015f, 0.015f);

        // Configure the locomotion mediator
        var bodyTransformer = this.gameObject.AddComponent<XRBodyTransformer>();
        var locomotionMediator = this.gameObject.AddComponent<LocomotionMediator>();

        // Configure teleportation provider
        var teleportationProvider = this.gameObject.AddComponent<TeleportationProvider>();
        teleportationProvider.mediator = locomotionMediator;

        // Configure snap turn provider
        var snapTurnProvider = this.gameObject.AddComponent<SnapTurnProvider>();
        snapTurnProvider.mediator = locomotionMediator;
        // Each snap turns 18°, so 20 snaps make a full circle; debounceTime spaces snaps at least
        // 0.3 s apart.
        snapTurnProvider.turnAmount = 18;
        snapTurnProvider.debounceTime = 0.3f;
        rightHandTurnAction.action.Enable();
        // Makes the reader take its value from the referenced action rather than another source.
        snapTurnProvider.rightHandTurnInput.inputSourceMode = XRInputValueReader.InputSourceMode.InputActionReference;                                                                       
        snapTurnProvider.rightHandTurnInput.inputActionReference = rightHandTurnAction.reference;
        snapTurnProvider.enableTurnAround = false;

        // Configure continuous move provider
        var continuousMoveProvider = this.gameObject.AddComponent<ContinuousMoveProvider>();
        continuousMoveProvider.mediator = locomotionMediator;
        // Moves at 2.5 m/s. With strafe off, sideways stick input does not move the body sideways.
        continuousMoveProvider.moveSpeed = 2.5f;
        continuousMoveProvider.enableStrafe = false;
        rightHandMoveAction.action.Enable();
        continuousMoveProvider.rightHandMoveInput.inputSourceMode = XRInputValueReader.InputSourceMode.InputActionReference;
        continuousMoveProvider.rightHandMoveInput.inputActionReference = rightHandMoveAction.reference;

        // Configure teleport interactor with visuals and manage input
        var teleportController = teleportInteractor.AddComponent<XRRayInteractor>();
        // Casts a curved projectile arc launched at velocity 10 with acceleration 2.5, sampled at
        // 50 points.
        teleportController.lineType = XRRayInteractor.LineType.ProjectileCurve;
        teleportController.velocity = 10.0f;
        teleportController.acceleration = 2.5f;
        teleportController.sampleFrequency = 50;
        // The ray only interacts with objects on the "Teleport" interaction layer.
        teleportController.interactionLayers = InteractionLayerMask.GetMask("Teleport");

        var lineRenderer = teleportInteractor.AddComponent<LineRenderer>();
        lineRenderer.startWidth = 0.015f;
        lineRenderer.endWidth = 0.005f;
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        lineRenderer.useWorldSpace = true;

        var lineVisual = teleportInteractor.AddComponent<XRInteractorLineVisual>();
        // The line shows blue over a valid teleport target and red otherwise.
        lineVisual.validColorGradient = CreatePureColorGradient(Color.blue);
        lineVisual.invalidColorGradient = CreatePureColorGradient(Color.red);
        lineVisual.stopLineAtFirstRaycastHit = true;

        rightHandTeleportAction.action.Enable();
        teleportController.selectInput.inputSourceMode = XRInputButtonReader.InputSourceMode.InputActionReference;
        teleportController.selectInput.inputActionReferencePerformed = rightHandTeleportAction.reference;
        // With the State trigger, the ray selects while the teleport button is held. Releasing it
        // ends the selection, and InteractorSelector's selectExited listener switches back to the
        // primary interactor.
        teleportController.selectActionTrigger = XRBaseInputInteractor.InputTriggerType.State;

        lineVisual.lineLength = 50f;

    }

    /// <summary>
    /// Builds a constant gradient: the same color at both ends with full alpha throughout.
    /// </summary>
    private Gradient CreatePureColorGradient(Color targetColor)
    {
        var gradient = new Gradient();
        gradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(targetColor, 0.0f), new GradientColorKey(targetColor, 1.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 1.0f) });
        return gradient;
    }


    protected override void AvatarStart() {
    }

    protected override void CommonUpdate() {
    }

    protected override void ServerUpdate() {
    }

    protected override void PlayerUpdate() {

        if (!ClientServices.Get().immersive)
            return;

        // Takes the camera's heading flattened to the horizontal plane, so head pitch does not
        // tilt the body.
        var forward = Camera.main.transform.forward;
        forward.y = 0;
        var direction = forward.normalized;

        var up = Vector3.up;

        Quaternion targetRotation = Quaternion.LookRotation(direction, up);
        // Yaw change needed for the body. For example, camera yaw 30° and body yaw 10° give 20°.
        float angleDifference = targetRotation.eulerAngles.y - this.transform.eulerAngles.y;

        this.transform.rotation = targetRotation;
        // Undoes the body's turn on TrackingRoot around the player's position, so the camera's
        // world pose stays put. In the example, the body turns +20° and the root turns -20°.
        cameraOffset.transform.RotateAround(this.transform.position, Vector3.up, -angleDifference);
    }

    protected override void AvatarUpdate() {
    }

    /// <summary>
    /// The network-spawn hooks only run the base behaviour.
    /// </summary>
    protected override void ServerOnNetworkSpawn() {
        base.ServerOnNetworkSpawn();
    }

    protected override void PlayerOnNetworkSpawn() {
        base.PlayerOnNetworkSpawn();
    }

    protected override void AvatarOnNetworkSpawn() {
        base.AvatarOnNetworkSpawn();

    }
}
