/*
 * Callback that is passed the new and the previous GameObject when the edit target changes.
 */
using UnityEngine;

public interface EditTargetListener
{
    void OnEditTargetChanged(GameObject newTarget, GameObject oldTarget);
}
