// Stand-in for the Input System's TrackedPoseDriver (UnityEngine.InputSystem.XR), written for this project's build;
// not the engine. It holds its inputs; no device pose is read.
namespace UnityEngine.InputSystem.XR
{
    public class TrackedPoseDriver : MonoBehaviour
    {
        public InputActionProperty positionInput { get; set; }
        public InputActionProperty rotationInput { get; set; }
        public InputActionProperty trackingStateInput { get; set; }
    }
}
