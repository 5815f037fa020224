/*
 * Drives an animator speed parameter from forward movement, using a parameter ID hashed once in
 * Awake.
 */
using UnityEngine;

public class VirtualBodyBehaviour : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private string speedParam;
    [SerializeField] private float moveCorrection;

    private int speedParamID;

    protected void Awake() {
        speedParamID = Animator.StringToHash(speedParam);
    }

    public void Move(Vector3 translation)
    {
        // Scales forward distance by moveCorrection and floors it to one decimal. With correction
        // 1, z 0.37 gives 0.3, and z -0.37 gives -0.4.
        animator.SetFloat(speedParamID, Mathf.Floor(translation.z * 10 * moveCorrection) / 10);
    }

    public void Turn(Vector3 rotation)
    {
    }

    public void Act(string action)
    {
    }
}
