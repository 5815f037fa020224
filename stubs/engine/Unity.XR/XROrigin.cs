// Stand-in for XR Core Utilities' XROrigin (Unity.XR.CoreUtils), written for this project's build; not the engine.
// It holds what is set on it.
using UnityEngine;

namespace Unity.XR.CoreUtils
{
    public class XROrigin : MonoBehaviour
    {
        public enum TrackingOriginMode
        {
            NotSpecified,
            Floor
        }

        public Camera Camera { get; set; }
        public float CameraYOffset { get; set; }
        public GameObject CameraFloorOffsetObject { get; set; }
        public GameObject Origin { get; set; }
        public TrackingOriginMode RequestedTrackingOriginMode { get; set; }
    }
}
