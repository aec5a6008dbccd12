/*
 * Converts the mouse position between pixels and two normalized forms: a signed axis from -1 to 1
 * around the screen center, and a 0-to-1 fraction of the screen size. Each getter reads
 * Input.mousePosition, whose origin is the bottom-left corner. The transform methods turn those
 * values back into rounded pixels. With IgnoreOffScreenCoords set, the getters return NaN for
 * positions outside the screen.
 */
using UnityEngine;

public static class MouseInput
{
    static MouseInput()
    {
        // The center is read once, at the class's first use, and halving by shift floors odd
        // sizes: a width of 1921 gives 960.
        nCenterXPixel = (uint) Screen.width >> 1;
        nCenterYPixel = (uint) Screen.height >> 1;
        bIgnoreOffScreenCoords = false;
    }

    static uint nCenterXPixel;
    static uint nCenterYPixel;
    static bool bIgnoreOffScreenCoords;

    /// <summary>
    /// Off by default; while true, the getters report NaN instead of clamping off-screen positions,
    /// so callers must test with float.IsNaN because NaN fails every comparison.
    /// </summary>
    public static bool IgnoreOffScreenCoords {
        get { return bIgnoreOffScreenCoords; }
        set { bIgnoreOffScreenCoords = value; }
    }

    public static float GetMouseAxisX()
    {
        if (bIgnoreOffScreenCoords)
        {
            if (Input.mousePosition.x < 0 || Input.mousePosition.x > Screen.width)
            {
                return float.NaN;
            }
        }

        // Left of center divides by the center, right of center by the remaining width, so both
        // halves span 0 to 1 even when the width is odd.
        if (Input.mousePosition.x < nCenterXPixel)
        {
            // With width 1920 (center 960), x 480 gives -0.5, and x -100 gives 1060/960, clamped
            // to 1, so -1.
            return Mathf.Clamp01(Mathf.Abs(Input.mousePosition.x - nCenterXPixel) / nCenterXPixel) * -1.0f;
        }
        else if (Input.mousePosition.x > nCenterXPixel)
        {
            // With the same width, x 1440 gives 480/960 = 0.5.
            return Mathf.Clamp01((Input.mousePosition.x - nCenterXPixel) / (Screen.width - nCenterXPixel));
        }

        // Exactly at the center the result is 0.
        return 0.0f;
    }

    public static float GetMouseAxisY()
    {
        if (bIgnoreOffScreenCoords)
        {
            if (Input.mousePosition.y < 0 || Input.mousePosition.y > Screen.height)
            {
                return float.NaN;
            }
        }

        // Same mapping on y, so positive values lie above the center because mouse y counts up
        // from the bottom.
        if (Input.mousePosition.y < nCenterYPixel)
        {
            return Mathf.Clamp01(Mathf.Abs(Input.mousePosition.y - nCenterYPixel) / nCenterYPixel) * -1.0f;
        }
        else if (Input.mousePosition.y > nCenterYPixel)
        {
            return Mathf.Clamp01((Input.mousePosition.y - nCenterYPixel) / (Screen.height - nCenterYPixel));
        }

        return 0.0f;
    }

    /// <summary>
    /// This is like GetMouseAxisX(), except reversed. Axis value in pixels
    /// </summary>
    /// <param name="axis"></param>
    /// <returns></returns>
    public static float transformXAxisToPixel(float axis)
    {
        // Inverts the axis mapping, using the center as the scale on both sides: with center 960,
        // -0.5 gives 480 and 0.25 gives 1200.
        if (axis == 0)
        {
            return ( float ) nCenterXPixel;
        }
        else if (axis < 0)
        {
            return Mathf.Round(( float ) nCenterXPixel  - Mathf.Abs(( float ) nCenterXPixel * axis));
        }

        return Mathf.Round(( float ) nCenterXPixel + Mathf.Abs(( float ) nCenterXPixel  * axis));
    }

    /// <summary>
    /// This is like GetMouseAxisY(), except reversed. Axis value in pixels
    /// </summary>
    /// <param name="axis"></param>
    /// <returns></returns>
    public static float transformYAxisToPixel(float axis)
    {
        // Y counterpart, measured from the bottom edge like mouse y.
        if (axis == 0)
        {
            return ( float ) nCenterYPixel;
        }
        else if (axis < 0)
        {
            return Mathf.Round(( float ) nCenterYPixel - Mathf.Abs(( float ) nCenterYPixel * axis));
        }

        return Mathf.Round(( float ) nCenterYPixel + Mathf.Abs(( float ) nCenterYPixel * axis));
    }

    public static Vector2 GetMouseAxis()
    {
        return new Vector2(GetMouseAxisX(), GetMouseAxisY());
    }

    public static Vector2 transformAxisToPixel(float xAxis, float yAxis)
    {
        return new Vector2(transformXAxisToPixel(xAxis), transformYAxisToPixel(yAxis));
    }

    public static Vector2 transformAxisToPixel(Vector2 axis)
    {
        return new Vector2(transformXAxisToPixel(axis.x), transformYAxisToPixel(axis.y));
    }

    /// <summary>
    /// Normalizes the mouse location
    /// </summary>
    /// <returns>The mouse x position</returns>
    public static float GetMouseXPositionNormalized()
    {
        if (bIgnoreOffScreenCoords)
        {
            if (Input.mousePosition.x < 0 || Input.mousePosition.x > Screen.width)
            {
                return float.NaN;
            }
        }

        // Fraction of the width, clamped to [0,1]: x 480 on a 1920 width gives 0.25.
        return Mathf.Clamp01(Input.mousePosition.x / Screen.width);
    }

    /// <summary>
    /// Normalizes the mouse location
    /// </summary>
    /// <returns>The mouse y position</returns>
    public static float GetMouseYPositionNormalized()
    {
        if (bIgnoreOffScreenCoords)
        {
            if (Input.mousePosition.y < 0 || Input.mousePosition.y > Screen.height)
            {
                return float.NaN;
            }
        }

        return Mathf.Clamp01(Input.mousePosition.y / Screen.height);
    }

    /// <summary>
    /// Returns how far along the x: and y: axis the mouse is currently at, use to
    /// position windows where you want them
    /// </summary>
    /// <returns></returns>
    public static Vector2 GetMousePositionNormalized()
    {
        return new Vector2(GetMouseXPositionNormalized(), GetMouseYPositionNormalized());
    }

    /// <summary>
    /// Reverse of the normalized getters, rounded to whole pixels and not clamped: 0.25 on a width
    /// of 1920 gives 480, and 1.5 gives 2880.
    /// </summary>
    public static float transformNormalizedXtoPosition(float x)
    {
        return Mathf.Round(x * Screen.width);
    }

    public static float transformNormalizedYtoPosition(float y)
    {
        return Mathf.Round(y * Screen.height);
    }

    public static Vector2 transformNormalizedtoPosition(Vector2 position)
    {
        return new Vector2(transformNormalizedXtoPosition(position.x), transformNormalizedYtoPosition(position.y));
    }
}
