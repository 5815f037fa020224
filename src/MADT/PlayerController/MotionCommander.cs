/*
 * MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace MADT.PlayerController
{
    public class MotionCommander : MonoBehaviour
    {
    }
}
