// Stand-in for the FlexibleColorPicker asset's component, written for this project's build; not the asset.
// Setting color (as a user's pick does) raises onColorChange; SetColor only shows a colour, without raising it.
using UnityEngine;
using UnityEngine.Events;

public class FlexibleColorPicker : MonoBehaviour
{
    private Color current = Color.white;

    public UnityEvent<Color> onColorChange = new UnityEvent<Color>();

    public Color color
    {
        get => current;
        set
        {
            current = value;
            onColorChange.Invoke(value);
        }
    }

    public void SetColor(Color color)
    {
        current = color;
    }
}
