/*
 * Publishes a camera to GWMaster.Inst.UICamera, falling back to this object's Camera, then removes
 * itself; Awake, Start and Update retry until a camera is found.
 */
using UnityEngine;

public class SetUICameraInst : MonoBehaviour
{
	public Camera UICamera;

    void Awake()
    {
        if (this.UICamera != null)
        {
            // Cursor auto-hide is set only for an inspector-assigned camera, not the fallback.
            UICamera camera = this.UICamera.GetComponent<UICamera>();

            if (camera != null)
            {
                camera.autoHideCursor = true;
            }
        }

        Refresh();
    }

    void Start()
    {
        Refresh();
    }

    void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        if (UICamera == null)
        {
            UICamera = gameObject.GetComponent<Camera>();
        }

        if (UICamera != null)
        {
            GWMaster.Inst.UICamera = UICamera;

            // Destroy this script component - since the UI Camera only needs to be selected once
            Destroy(this);
        }
    }
}
