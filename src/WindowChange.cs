/*
 * Overrides the callback for rect size changes with an empty body, so a resize does nothing here.
 */
using UnityEngine.EventSystems;

public class WindowChange : UIBehaviour
{
    protected override void OnRectTransformDimensionsChange()
    {
    }
}
