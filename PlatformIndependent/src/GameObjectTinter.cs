/*
 * Implements ITintable by forwarding to a Tinter bound to this GameObject in Awake.
 */
using UnityEngine;

public class GameObjectTinter : MonoBehaviour, ITintable
{
	Tinter Tinter = new Tinter();

	void Awake()
	{
		Tinter.GameObject = gameObject;
	}

	public void Tint(Color color)
	{
		Tinter.Tint(color);
	}
	public void RemoveTint()
	{
		Tinter.RemoveTint();
	}
}
