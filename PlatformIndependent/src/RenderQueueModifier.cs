/*
 * Keeps this object's renderers drawn just in front of or just behind an NGUI widget. It copies
 * the widget draw call's render queue, offset by one, and its sorting order onto every material.
 * Renderers are gathered at Start or through RefreshRenderers, and FixedUpdate rewrites materials
 * only when the queue or the sort order changes.
 */
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour
{
	public UIWidget m_target;
	
	public enum RenderType
	{
		FRONT,
		BACK
	}
	
	public RenderType m_type;
	
	public bool GetAllRenderersInDescendants = false;
	
	private Renderer[] _renderers;
	private int _lastQueue;
	private int _lastSort;
	
	private void Start()
	{
		RefreshRenderers();
	}
	
	private void FixedUpdate()
	{
		// Nothing happens until the widget has a draw call.
		if(m_target == null || m_target.drawCall == null)
			return;
		System.Int32 currentQueue = m_target.drawCall.renderQueue;
		currentQueue += (m_type == RenderType.FRONT ? 1 : -1);
		System.Int32 currentSort = m_target.drawCall.sortingOrder;
		
		if(_lastQueue != currentQueue || _lastSort != currentSort)
		{
			_lastQueue = currentQueue;
			_lastSort = currentSort;
			foreach (Renderer r in _renderers)
			{
				for(int i = 0; i < r.materials.Length; i++)
					r.materials[i].renderQueue = _lastQueue;
				
				r.sortingOrder = _lastSort;
			}
		}
	}
	
	public void RefreshRenderers()
	{
		_renderers = GetAllRenderersInDescendants ? this.GetComponentsInDescendants<Renderer>() : GetComponentsInChildren<Renderer>();
		// Renderers on this object itself are appended after the gathered ones.
		Renderer[] additionalRenderers = GetComponents<Renderer>();
		if(additionalRenderers.Length > 0)
		{
			var renderers = new Renderer[_renderers.Length + additionalRenderers.Length];
			for(int i = 0; i < _renderers.Length; ++i)
				renderers[i] = _renderers[i];
			for(int i = 0; i < additionalRenderers.Length; ++i)
				renderers[_renderers.Length + i] = additionalRenderers[i];
			
			_renderers = renderers;
		}
	}
}
