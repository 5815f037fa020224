using UnityEngine;

public class Rotator : MonoBehaviour
{
    protected void Update()
    {
        // Rotate the object around the Y axis
        transform.Rotate(Vector3.up, Time.deltaTime * 180f);
    }
}
