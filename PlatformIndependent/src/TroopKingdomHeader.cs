/*
 * Plain Unity component holding a kingdom localizer and id, with no behaviour.
 */
using UnityEngine;

public class TroopKingdomHeader : MonoBehaviour
{
	public GWLocalize KingdomLocalizer;
	public int KingdomID;
}
