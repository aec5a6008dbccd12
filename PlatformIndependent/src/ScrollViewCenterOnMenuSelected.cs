/*
 * Each frame, nudges the scroll view's horizontal and/or vertical scroll bar so the menu's
 * selected element drifts toward screen centre. Speed grows with the element's pixel distance from
 * centre and is scaled by frame time, so motion eases in rather than snapping.
 * FixupMenuAndScrollView fills unassigned references from the surrounding hierarchy.
 */
using UnityEngine;
using Dalnorex.Utility;

public class ScrollViewCenterOnMenuSelected : MonoBehaviour
{
	public GWMenu Menu;
    public UIScrollView ScrollView;

    public bool CenterOnX;
    public bool CenterOnY;

    void Start()
    {
    }

    void Update()
    {
        // Skips the frame while anything needed for the screen-space comparison is missing.
        if (Menu == null || Menu.SelectedElement == null || GWMaster.Inst.UICamera == null || ScrollView == null)
        {
            return;
        }

        if (CenterOnX)
        {
            CenterOnSelectedX();
        }

        if (CenterOnY)
        {
            CenterOnSelectedY();
        }
    }

    public void CenterOnSelectedX()
    {
        if (ScrollView == null || ScrollView.horizontalScrollBar == null)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        Camera uiCamera = GWMaster.Inst.UICamera;
        GWMenuElement element = Menu.SelectedElement;

        Vector3 elementPos = uiCamera.WorldToScreenPoint(element.transform.position);

        float curPos = ScrollView.horizontalScrollBar.value;
        float screenMid = Screen.width * 0.5f;
        float absDiff = Mathf.Abs(elementPos.x - screenMid);

        // A 10-pixel dead zone stops jitter near centre. Example: x=900 on a 1280-wide screen
        // gives absDiff 260, so at 60 fps the value rises about 0.0087 per frame.
        if (absDiff > 10.0f)
        {
            if (elementPos.x < screenMid)
            {
                curPos -= deltaTime * (absDiff / 500.0f);
            }
            else if (elementPos.x > screenMid)
            {
                curPos += deltaTime * (absDiff / 500.0f);
            }
        }

        curPos = Mathf.Clamp(curPos, 0.0f, 1.0f);

        ScrollView.horizontalScrollBar.value = curPos;
    }

    public void CenterOnSelectedY()
    {
        if (ScrollView == null || ScrollView.verticalScrollBar == null)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        Camera uiCamera = GWMaster.Inst.UICamera;
        GWMenuElement element = Menu.SelectedElement;

        // Acts only when the selected element sits inside this scroll view.
        if (element == null || element.FindComponentInParentsRecursively<UIScrollView>() != ScrollView)
        {
            return;
        }

        Vector3 elementPos = uiCamera.WorldToScreenPoint(element.transform.position);

        float curPos = ScrollView.verticalScrollBar.value;
        float screenMid = Screen.height * 0.5f;
        // Divisor is 5% of content height, so taller content moves the bar more slowly for the
        // same pixel offset.
        float screenScrollMax = ScrollView.bounds.size.y * 0.05f;
        float absDiff = Mathf.Abs(elementPos.y - screenMid);

        if (absDiff > 10.0f)
        {
            // Screen y grows upward, so the sign is reversed relative to the horizontal case.
            if (elementPos.y < screenMid)
            {
                curPos += deltaTime * (absDiff / screenScrollMax);
            }
            else if (elementPos.y > screenMid)
            {
                curPos -= deltaTime * (absDiff / screenScrollMax);
            }
        }

        curPos = Mathf.Clamp(curPos, 0.0f, 1.0f);

        ScrollView.verticalScrollBar.value = curPos;
    }

    /// <summary>
    /// Fills only unassigned references: Menu from the nearest parent GWMenu, ScrollView from this
    /// object, else the menu's children.
    /// </summary>
    public void FixupMenuAndScrollView()
    {
        if (Menu == null)
        {
            Menu = gameObject.FindComponentInParentsRecursively<GWMenu>();
        }

        if (ScrollView == null)
        {
            ScrollView = gameObject.GetComponent<UIScrollView>();

            if (Menu != null && ScrollView == null)
            {
                ScrollView = Menu.gameObject.GetComponentInChildren<UIScrollView>();
            }
        }
    }
}
