/*
 * Shows a positive quantity as "x" plus its LocalizeInt text with the lock sprite hidden; zero or
 * negative clears the label and shows the lock.
 */
using UnityEngine;

namespace Dalnorex
{
	/// <summary>
	/// Used to display quantity with x prefix.
	/// </summary>
	public class QuantityContainer : MonoBehaviour 
	{
		public UILabel QuantityValue;
		public UISprite QuantityLock;

		public void UpdateQuantity(int Quantity)
		{
			if (Quantity > 0)
			{
				QuantityValue.TextId("x" + Quantity.LocalizeInt());
				QuantityLock.gameObject.SetActive(false);
			}
			else
			{
				QuantityValue.TextId(string.Empty);
				QuantityLock.gameObject.SetActive(true);
			}
		}
	}
}
