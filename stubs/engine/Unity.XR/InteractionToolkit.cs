// Stand-in for the XR Interaction Toolkit (UnityEngine.XR.Interaction.Toolkit and its .Inputs, .Inputs.Readers,
// .Interactors, .Interactors.Visuals, .Locomotion, .Locomotion.Movement, .Locomotion.Teleportation and
// .Locomotion.Turning namespaces), written for this project's build; not the engine. The components hold what is set
// on them: nothing is tracked, cast, selected or moved.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public struct InteractionLayerMask
    {
        // Layer names get their bits in the order they are first asked for; "Default" is layer 0.
        private static readonly List<string> names = new List<string> { "Default" };

        public int value { get; set; }

        public static implicit operator InteractionLayerMask(int value)
        {
            return new InteractionLayerMask { value = value };
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                // Each new name takes the next free bit until 32 names are held, and after that a
                // new name adds no bit; in the toolkit a name not defined in the interaction layer
                // settings adds no bit.
                if (!names.Contains(layerName) && names.Count < 32)
                {
                    names.Add(layerName);
                }
                int index = names.IndexOf(layerName);
                if (index >= 0)
                {
                    mask |= 1 << index;
                }
            }
            return mask;
        }
    }

    public class SelectExitEventArgs
    {
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs
{
    public class InputActionManager : MonoBehaviour
    {
        public List<InputActionAsset> actionAssets { get; set; }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs.Readers
{
    public abstract class XRInputValueReader
    {
        public enum InputSourceMode
        {
            Unused,
            InputActionReference
        }

        public InputSourceMode inputSourceMode { get; set; }
    }

    public class XRInputValueReader<TValue> : XRInputValueReader where TValue : struct
    {
        public InputActionReference inputActionReference { get; set; }
    }

    public class XRInputButtonReader : XRInputValueReader
    {
        public InputActionReference inputActionReferencePerformed { get; set; }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;

    public abstract class XRBaseInteractor : MonoBehaviour
    {
        public InteractionLayerMask interactionLayers { get; set; }

        public UnityEvent<SelectExitEventArgs> selectExited { get; } = new UnityEvent<SelectExitEventArgs>();
    }

    public abstract class XRBaseInputInteractor : XRBaseInteractor
    {
        /// <summary>
        /// Only State exists here; the toolkit also has StateChange, Toggle and Sticky.
        /// </summary>
        public enum InputTriggerType
        {
            State
        }

        public XRInputButtonReader selectInput { get; } = new XRInputButtonReader();

        public InputTriggerType selectActionTrigger { get; set; }
    }

    public class XRRayInteractor : XRBaseInputInteractor
    {
        public enum LineType
        {
            StraightLine,
            ProjectileCurve
        }

        public LineType lineType { get; set; }
        public float velocity { get; set; }
        public float acceleration { get; set; }
        public int sampleFrequency { get; set; }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors.Visuals
{
    [RequireComponent(typeof(LineRenderer))]
    public class XRInteractorLineVisual : MonoBehaviour
    {
        public Gradient validColorGradient { get; set; }
        public Gradient invalidColorGradient { get; set; }
        public bool stopLineAtFirstRaycastHit { get; set; }
        public float lineLength { get; set; }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion
{
    public class XRBodyTransformer : MonoBehaviour
    {
    }

    public class LocomotionMediator : MonoBehaviour
    {
    }

    public abstract class LocomotionProvider : MonoBehaviour
    {
        public LocomotionMediator mediator { get; set; }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation
{
    public class TeleportationProvider : LocomotionProvider
    {
    }

    public class TeleportationArea : MonoBehaviour
    {
        public InteractionLayerMask interactionLayers { get; set; }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Turning
{
    using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;

    public class SnapTurnProvider : LocomotionProvider
    {
        public float turnAmount { get; set; }
        public float debounceTime { get; set; }
        public bool enableTurnAround { get; set; }
        public XRInputValueReader<Vector2> rightHandTurnInput { get; } = new XRInputValueReader<Vector2>();
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Movement
{
    using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;

    public class ContinuousMoveProvider : LocomotionProvider
    {
        public float moveSpeed { get; set; }
        public bool enableStrafe { get; set; }
        public XRInputValueReader<Vector2> rightHandMoveInput { get; } = new XRInputValueReader<Vector2>();
    }
}
