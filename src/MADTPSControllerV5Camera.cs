/*
 * Drives a third-person orbit camera for the locally owned networked player. On spawn it puts the
 * assigned or main camera under a new pivot object and builds tweens for distance, yaw and pitch.
 * Update reads mouse drag and scroll input and recomputes the pivot offset, which can be shifted
 * to a collider or renderer bounds center. LateUpdate advances the tweens and writes their values
 * into the pivot and camera transforms. Both per-frame methods act only when IsLocalPlayer and
 * depend on OnNetworkSpawn having created the pivot and tweens.
 */
using com.jalbero.Tween;
using com.jalbero.Tween.Easing.Penner;
using Unity.Netcode;

using UnityEngine;
using UnityEngine.EventSystems;

using com.jalbero.Tween.Easing.UnityEngine;
using MADT.PlayerController;


public class MADTPSControllerV5Camera : NetworkBehaviour, IMADTPControllableCamera
{
    /// <summary>
    /// Chooses which bounds Update adds to the pivot; NONE leaves only the serialized pivot
    /// offsets.
    /// </summary>
    private enum AutoPivotLogic
    {
        NONE, COLLIDER, RENDERER
    }
    [SerializeField]
    private AutoPivotLogic autoPivot = AutoPivotLogic.COLLIDER;

    [SerializeField]
    private float dist = 3f;

    [SerializeField]
    private float idleYaw = 0f;
    [SerializeField]
    private bool resetYawOnMovement = true;
    [SerializeField]
    private float yaw = 0f;

    [SerializeField]
    private float idlePitch = 45f;
    [SerializeField]
    private bool resetPitchOnMovement = false;
    [SerializeField]
    private float pitch = 45f;

    [SerializeField]
    private bool orbitYawOnLeftDrag = true;
    [SerializeField]
    private bool orbitPitchOnLeftDrag = true;
    [SerializeField]
    private bool orbitYawOnRightDrag = true;
    [SerializeField]
    private bool orbitPitchOnRightDrag = true;

    [SerializeField]
    private float horizontalOffset = 0f;
    [SerializeField]
    private float verticalOffset = 0f;

    [SerializeField]
    private float horizontalPivotXOffset = 0f;
    [SerializeField]
    private float horizontalPivotZOffset = 0f;
    [SerializeField]
    private float verticalPivotOffset = 0f;

    [SerializeField]
    private bool limitYawRange = false;
    [SerializeField]
    private float minYaw = -90f;
    [SerializeField]
    private float maxYaw = 90f;
    [SerializeField]
    private bool limitPitchRange = true;
    [SerializeField]
    private float minPitch = -90f;
    [SerializeField]
    private float maxPitch = 90f;

    [SerializeField]
    private bool limitDistanceRange = true;
    [SerializeField]
    private float minDistance = 2f;
    [SerializeField]
    private float maxDistance = 50f;

    [SerializeField]
    private Camera cam;
    private BasicTween distManager;
    private BasicTween yawManager;
    private BasicTween pitchManager;

    private float pivotX;
    private float pivotZ;
    private float pivotY;

    [SerializeField]
    private bool autoPivotVertical;
    [SerializeField]
    private bool autoPivotHorizontal;
    [SerializeField]
    private Collider autoPivotCollider;
    [SerializeField]
    private Renderer autoPivotRenderer;

    private GameObject camPivot;
    private MovementDetector movementDetector;

    public void Awake () {

    }
    /// <summary>
    /// Only the local player's instance claims the camera. Parenting it under camPivot lets the
    /// pivot's rotation swing it around the player.
    /// </summary>
    public override void OnNetworkSpawn () {
        base.OnNetworkSpawn();
        if (IsLocalPlayer) {
            if (cam == null) {
                cam = Camera.main;
            }
            camPivot = new GameObject("Camera Pivot");
            camPivot.transform.parent = transform;
            cam.transform.parent = camPivot.transform;

            // Without a range limit the distance tween is speed-based. Otherwise it uses the
            // overload that also takes minDistance and maxDistance, and it is duration-based.
            if (!limitDistanceRange)
                distManager = new BasicTween(
                dist,
                Quint.EaseOut,
                BasicTween.RateLogic.SPEED, .2f);
            else distManager = new BasicTween(
                dist, minDistance, maxDistance,
                Quint.EaseOut,
                BasicTween.RateLogic.DURATION, 1);

            yawManager = new BasicTween(
                idleYaw,
                SmoothStep.EaseInOut,
                BasicTween.RateLogic.SPEED, 180);
            pitchManager = new BasicTween(
                idlePitch,
                SmoothStep.EaseInOut,
                BasicTween.RateLogic.SPEED, 180);

            movementDetector = new MovementDetector(transform);
        }
    }

    /// <summary>
    /// Bounds sources not set in the inspector fall back to components on the same GameObject.
    /// </summary>
    public void Start () {
        if (IsLocalPlayer) {
            if (autoPivotCollider == null) {
                autoPivotCollider = GetComponent<Collider>();
            }
            if (autoPivotRenderer == null) {
                autoPivotRenderer = GetComponent<Renderer>();
            }
        }
    }

    public void Update () {
        // While the pointer is over a UI element, all camera input is skipped for the frame, so
        // drags and scrolls on UI leave the camera alone. This check runs before the IsLocalPlayer
        // test.
        if (EventSystem.current.IsPointerOverGameObject()) return;
        if (IsLocalPlayer) {

            // The pivot is rebuilt from the serialized offsets every frame, so the bounds offsets
            // added below do not accumulate.
            pivotX = horizontalPivotXOffset;
            pivotZ = horizontalPivotZOffset;
            pivotY = verticalPivotOffset;

            switch (autoPivot) {
                case AutoPivotLogic.COLLIDER:
                if (autoPivotCollider != null) {
                        if (autoPivotHorizontal) {
                        // The offset is the bounds center minus the player position. For example,
                        // a center x of 1.5 with the player at x 1 adds 0.5.
                        pivotX += autoPivotCollider.bounds.center.x - transform.position.x;
                        pivotZ += autoPivotCollider.bounds.center.z - transform.position.z;
                        }
                    if (autoPivotVertical)
                    pivotY += autoPivotCollider.bounds.center.y - transform.position.y;
                    }
                    break;
                case AutoPivotLogic.RENDERER:
                    if (autoPivotRenderer != null) {
                    if (autoPivotHorizontal) {
                        pivotX += autoPivotRenderer.bounds.center.x - transform.position.x;
                        pivotZ += autoPivotRenderer.bounds.center.z - transform.position.z;
                    }
                    if (autoPivotVertical)
                    pivotY += autoPivotRenderer.bounds.center.y - transform.position.y;
                    }
                break;
            }

            // Releasing either button sends yaw and pitch back toward their idle angles.
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)) {
                yawManager.SetTarget(idleYaw, false);
                pitchManager.SetTarget(idlePitch, false);
            }

            if ((Input.GetMouseButton(0) && orbitYawOnLeftDrag) ||
                (Input.GetMouseButton(1) && orbitYawOnRightDrag)) {
                // Horizontal mouse movement is scaled by 3. Deltas of 0.001 or less are dropped.
                float dyaw = Input.GetAxis("Mouse X") * 3f;
                if (Mathf.Abs(dyaw) > 0.001f)
                    yawManager.SetValue(dyaw, true);
            }

            if ((Input.GetMouseButton(0) && orbitPitchOnLeftDrag) ||
                (Input.GetMouseButton(1) && orbitPitchOnRightDrag)) {
                float dpitch = Input.GetAxis("Mouse Y") * 3f;
                if (!Helpers.Zero(dpitch)) pitchManager.SetValue(dpitch, true);
            }

            // This reduces to scroll * dist / (dist + 3), so steps grow with distance. At dist 3
            // one notch gives 0.5; at dist 47 it gives 0.94. The result is negated before it
            // reaches the distance tween.
            float ddist = Input.mouseScrollDelta.y * dist * 0.025f / (0.025f * (dist + 3));
            if (Mathf.Abs(ddist) > 0.001f) distManager.SetTarget(-ddist, true);
        }
    }

    public void LateUpdate () {
        if (IsLocalPlayer) {

            // Yaw and pitch tweens advance only when their reset flag is set, but their current
            // values are read every frame either way.
            if (resetYawOnMovement) yawManager.Update(Time.deltaTime);
            if (resetPitchOnMovement) pitchManager.Update(Time.deltaTime);
            yaw = yawManager.GetValue();
            pitch = pitchManager.GetValue();

            distManager.Update(Time.deltaTime);
            dist = distManager.GetValue();

            UpdateCameraTransform();
        }
    }

    /// <summary>
    /// The camera sits dist units along the pivot's local -Z, shifted by the view offsets. The
    /// pivot's (pitch, yaw, 0) rotation orbits it. With dist 3 and pitch 45, the camera ends up
    /// about 2.12 above and 2.12 behind the pivot.
    /// </summary>
    protected void UpdateCameraTransform () {
        cam.transform.localPosition = new Vector3(horizontalOffset, verticalOffset, -dist);
        camPivot.transform.localPosition = new Vector3(pivotX, pivotY, pivotZ);
        camPivot.transform.localEulerAngles = new Vector3(pitch, yaw, 0);
    }

    /// <summary>
    /// Each component must differ by strictly less than e.
    /// </summary>
    public static bool eq (Vector3 a, Vector3 b, float e = 1e-45f)
        => Mathf.Abs(a.x - b.x) < e && Mathf.Abs(a.y - b.y) < e && Mathf.Abs(a.z - b.z) < e;
    public static bool eq (Quaternion a, Quaternion b, float e = 1e-45f)
        => Mathf.Abs(a.x - b.x) < e && Mathf.Abs(a.y - b.y) < e && Mathf.Abs(a.z - b.z) < e && Mathf.Abs(a.w - b.w) < e;
    /// <summary>
    /// Also accepts b negated, because q and -q describe the same rotation.
    /// </summary>
    public static bool eqabs (Quaternion a, Quaternion b, float e = 1e-45f)
        => (Mathf.Abs(a.x - b.x) < e && Mathf.Abs(a.y - b.y) < e && Mathf.Abs(a.z - b.z) < e && Mathf.Abs(a.w - b.w) < e)
        || (Mathf.Abs(a.x + b.x) < e && Mathf.Abs(a.y + b.y) < e && Mathf.Abs(a.z + b.z) < e && Mathf.Abs(a.w + b.w) < e);

    /// <summary>
    /// Compares the transform against a stored snapshot. HasMoved refreshes that snapshot, so each
    /// call reports change since the previous call or Reset. Before the first snapshot,
    /// lastRotation is the all-zero default quaternion, so the first HasMoved reports movement.
    /// </summary>
    public class MovementDetector {
        private Transform transform;
        private Vector3 lastPosition;
        private Quaternion lastRotation;
        public MovementDetector (Transform transform) {
            this.transform = transform;
        }
        public bool HasMoved () {
            // float.Epsilon as the tolerance makes any nonzero difference count as movement.
            bool moved =
                !eq(transform.position, lastPosition, float.Epsilon) ||
                !eqabs(transform.rotation, lastRotation, float.Epsilon);
            Reset();
            return moved;
        }
        public void Reset () {
            lastPosition = transform.position;
            lastRotation = transform.rotation;
        }
    }

    
}
