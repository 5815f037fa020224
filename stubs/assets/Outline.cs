// Stand-in for the Outline asset's Outline component, written for this project's build; not the asset.
// It holds its settings; nothing is drawn.
using UnityEngine;

public class Outline : MonoBehaviour
{
    public enum Mode
    {
        OutlineAll
    }

    public Mode OutlineMode { get; set; }
    public Color OutlineColor { get; set; }
    public float OutlineWidth { get; set; }
}
