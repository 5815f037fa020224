/*
 * Shows the alias on the nameplate and tints the skin renderer's material through its "_Color"
 * property.
 */
using UnityEngine;

public class VirtualBodyAppearance : MonoBehaviour {

    [SerializeField] private Billboard nameplate;
    [SerializeField] private SkinnedMeshRenderer skin;

    public void SetAvatarAlias(string alias) {
        nameplate.SetText(alias);
    }

    public void SetAvatarColor(Color color) {
        skin.material.SetColor("_Color", color);
    }
}
