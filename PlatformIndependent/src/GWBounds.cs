using System;
using UnityEngine;

[Serializable]
public class GWBounds {
    public Vector2 XPadding;
    public Vector2 YPadding;
    public Vector2 ZoomRange; // zoom 'min' and 'max' respectively
    public Vector2 AspectRatioOffsets; // Aspect min and max lerp..x = down; y = up (don't ask!).

    // readability purposes only
    public float MinX {
        get { return XPadding.x; }
    }

    public float MaxX {
        get { return XPadding.y; }
    }

    public float MinY {
        get { return YPadding.x; }
    }

    public float MaxY {
        get { return YPadding.y; }
    }

    /// <summary>
    /// Returns the XYZW bounds relative to the zoom 'z' parameter
    /// </summary>
    /// <param name="zoom"></param>
    /// <returns></returns>
    public Vector4 Bounds(float zoom) {
        // Aspect is measured against 16:9, so a 16:9 camera gives 1 and no aspect offset.
        var aspectRatio = WorldMapManager.Inst.MapCamera.aspect / 1.7777778f;
        
        var aspectOffset = 1f;
        if (aspectRatio > 1f) {
            // Wider screens lerp toward the y offset; e.g. aspect ratio 1.2 takes 20% of the way
            // from 1 to AspectRatioOffsets.y.
            aspectOffset = Mathf.Lerp(1f, AspectRatioOffsets.y, aspectRatio-1f);
        }
        else {
            aspectOffset = Mathf.Lerp(1f, AspectRatioOffsets.x, 1f - aspectRatio);
        }

        var clampedZoom = Mathf.Clamp(zoom, ZoomRange.x, ZoomRange.y);
        // Zoom mapped to 0..1 across ZoomRange; the range must not be zero width or this divides
        // by zero.
        var zoomValue = (clampedZoom-ZoomRange.x) / (ZoomRange.y-ZoomRange.x);
        // Math.Min keeps z at zero or above, so the x bounds never flip sign; e.g. padding (10,4),
        // zoomValue 0.5, offset 1 gives z = 8.
        var z = XPadding.x - Mathf.Min(XPadding.x, zoomValue * XPadding.y * aspectOffset);
        var w = YPadding.x - (zoomValue * YPadding.y);
        // Bounds are symmetric around the origin: (minX, minY, maxX, maxY).
        var result = new Vector4(-z,-w,z,w);
        return result;
    }
}
