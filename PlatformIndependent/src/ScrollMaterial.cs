/*
 * Scrolls the main texture of a renderer's material each frame at separate X and Y speeds, keeping
 * each offset inside one texture repeat.
 */
using UnityEngine;

public class ScrollMaterial : MonoBehaviour
{

	public float scrollSpeed = 0.5f;
	public float YScrollSpeed;
	public Renderer Renderer;
	private Material targetMaterial;
	void Start()
	{

		if (this.Renderer == null)
		this.Renderer = this.GetComponent<Renderer>();
		if (this.Renderer != null)
		this.targetMaterial = Renderer.material;

	}

	void Update()
	{
		// Example: at Time.time 3.0 with speed 0.5, 1.5 % 1 gives an offset of 0.5.
		float offset = Time.time * scrollSpeed % 1;
		float offsetY = Time.time * YScrollSpeed % 1;
		targetMaterial.SetTextureOffset("_MainTex", new Vector2(offset, offsetY));
	}
}
