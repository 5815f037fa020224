/*
 * Draws the static version numbers as "v5.13.3", right-aligned in a 100×30 box that ends 10 pixels
 * from the screen's right edge.
 */
using UnityEngine;

public class VersionInfo : MonoBehaviour {

	public static int major = 5;
	public static int minor = 13;
	public static int implementation = 3;
	
	protected void OnGUI() {
		GUIStyle myStyle = new GUIStyle(GUI.skin.label);
		myStyle.alignment = TextAnchor.UpperRight;
		GUI.Label(new Rect(Screen.width - 110, 5, 100, 30), string.Format("v{0}.{1}.{2}", major, minor, implementation), myStyle);
	}
}
