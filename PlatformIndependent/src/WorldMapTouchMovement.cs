/*
 * Scales touch drags on the world map by screen size and forwards them to the map unless a
 * tutorial is active, and closes any open submenu when pressed.
 */
using UnityEngine;

public class WorldMapTouchMovement : GWButton
{
    public WorldMap WorldMapParent;
    protected override void OnDrag(Vector2 scrollDelta)
    {
        float width = Screen.width;
        float height = Screen.height;
        float ratio = width / height;
        scrollDelta.x = scrollDelta.x / width * ratio;
        scrollDelta.y /= height;
        if (!TutorialMenu.TutorialActive)
        {
            this.WorldMapParent.OnDrag(scrollDelta);
        }
    }

    protected override void OnPress(bool isDown)
    {
        if (isDown)
        {
            this.WorldMapParent.CloseActiveSubMenu(false);
        }
    }
}
