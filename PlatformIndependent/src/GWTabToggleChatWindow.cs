/*
 * Chat tab that passes press and drag input to a parent drag-and-drop item instead of the base
 * OnPress and OnDrag handling. Its notification icon starts hidden.
 */
using UnityEngine;

public class GWTabToggleChatWindow : GWTabToggle {

    public UILabel TitleLabel;
    public string ChatRoomId;
    public UIDragDropItem DragDropItemParent;
    public UISprite NotificationIcon;

    protected override void Start() {
        base.Start();
        // Hidden with alpha 0 rather than by deactivating the object.
        NotificationIcon.alpha = 0f;
    }

    protected override void OnPress(bool isPressed) {
        // Base OnPress is not called, so a press reaches only DragDropItemParent, and only when it
        // is set.
        if (DragDropItemParent != null) {
            DragDropItemParent.OnPress(isPressed);
        }
    }

    protected virtual void OnDragStart() {
        if (DragDropItemParent != null) {
            DragDropItemParent.OnDragStart();
        }
    }

    protected override void OnDrag(Vector2 delta) {
        if (DragDropItemParent != null) {
            DragDropItemParent.OnDrag(delta);
        }
    }

    protected virtual void OnDragEnd() {
        if (DragDropItemParent != null) {
            DragDropItemParent.OnDragEnd();
        }
    }
}
