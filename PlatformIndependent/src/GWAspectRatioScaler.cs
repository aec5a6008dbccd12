/*
 * Measures how wide a content object's children are by attaching a temporary GWSizerBox, and
 * stores that width, truncated to an int, in ContentWidth.
 */
using UnityEngine;

[ExecuteInEditMode] 
public class GWAspectRatioScaler : MonoBehaviour
{
	[SerializeField]
	public int ContentWidth;
    [SerializeField]
    public GameObject ContentArea;

	public void CalculateContentWidth()
	{
        GameObject area = ContentArea;
        // With no ContentArea set, this object is measured instead, but only if it carries a
        // GWMenu; otherwise nothing changes.
        if (area == null && GetComponent<GWMenu>() != null)
        {
            area = GetComponent<GWMenu>().gameObject;
        }
        if (area)
        {
            GWSizerBox sizerBox = area.AddComponent<GWSizerBox>();
            sizerBox.CalculateBoundsOfAllChildObjects();
            this.ContentWidth = (int)sizerBox.Size.x;
            DestroyImmediate(sizerBox);
        }
	}
}
