using TMPro;
using UnityEngine;

public class Billboard : MonoBehaviour
{
    [SerializeField] private TMP_Text textComponent;
    [SerializeField] private string defaultText;

    public void SetText(string text)
    {
        textComponent.text = text;
    }

    /// <summary>
    /// Falls back to the first TMP_Text on this object or its children; an empty defaultText keeps
    /// the existing text.
    /// </summary>
    protected void Awake()
    {
        if (textComponent == null)
        {
            textComponent = GetComponentInChildren<TMP_Text>();
        }
        if (defaultText != null && defaultText.Length > 0)
        {
            textComponent.text = defaultText;
        }
    }

    protected void Update()
    {
        // Get the main camera
        if (Camera.main != null)
        {
            // Calculate direction from object to camera
            Vector3 direction = Camera.main.transform.position - transform.parent.position;

            // Optional: Prevent tilting up/down (y-axis rotation only)
            direction.y = 0;

            // Look at the camera
            Quaternion lookRotation = Quaternion.LookRotation(direction.normalized);
            transform.rotation = lookRotation;
        }
    }
}
