/*
 * Records the original _Color of every renderer under a GameObject when the object is assigned.
 * Tint stores a color and applies it to all of them, and RemoveTint restores the recorded colors.
 * A tint set before any object is assigned, or active when the object changes, carries over to the
 * new object.
 */
using UnityEngine;

/// <summary>
/// Tints entire GameObject, including all children.
/// </summary>
public class Tinter : ITintable {
    /// <summary>
    /// Renderers and OriginalColors are parallel arrays. Entries whose material lacks _Color keep
    /// the default color and are skipped on both apply and restore.
    /// </summary>
    private Renderer[] Renderers;
    private Color[] OriginalColors;
    private Color? TintColor;

    private GameObject _GameObject;
    public GameObject GameObject {
        set {
            // RemoveTint clears TintColor, so the color is saved first and restored afterwards.
            // The old object gets its colors back, and SaveColors then reapplies the tint to the
            // new object.
            if (_GameObject != null && TintColor != null) {
                Color tint = TintColor.Value;
                RemoveTint();
                TintColor = tint;
            }
            _GameObject = value;
            SaveColors();
        }
        get {
            return _GameObject;
        }
    }

    private void SaveColors() {
        Renderers = GameObject.GetComponentsInChildren<Renderer>();
        OriginalColors = new Color[Renderers.Length];

        for (int i = 0; i < Renderers.Length; i++) {
            if (Renderers[i].material.HasProperty("_Color")) {
                OriginalColors[i] = Renderers[i].material.color;
            }
        }

        if (TintColor != null) {
            Tint(TintColor.Value);
        }
    }

    public void Tint(Color tint) {
        TintColor = tint;
        if (GameObject != null) {
            SetRendererColor(TintColor.Value);
        }
    }

    public void RemoveTint() {
        TintColor = null;
        if (GameObject == null) {
            return;
        }

        for (int i = 0; i < Renderers.Length; i++) {
            if (Renderers[i].material.HasProperty("_Color")) {
                Renderers[i].material.color = OriginalColors[i];
            }
        }
    }

    private void SetRendererColor(Color color) {
        for (int i = 0; i < Renderers.Length; i++) {
            if (Renderers[i].material.HasProperty("_Color")) {
                Renderers[i].material.color = color;
            }
        }
    }
}
