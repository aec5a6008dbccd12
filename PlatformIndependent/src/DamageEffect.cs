/*
 * Shows a damage trail that hops from a start point across up to four targets, and pops a floating
 * damage number on each target as the trail reaches it. PlayEffect walks pDamageToDisplay in
 * order: it launches a TrailEffect to the next non-null entry, waits for the flight, then updates
 * that troop's health and shows or extends its label through ShowDamageText. The static
 * ActiveTroops list is shared by every DamageEffect, so repeated hits on the same troop can be
 * merged into one label. The object destroys itself once no label parented under it is still
 * active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DamageEffectData {
	public PuzzleTroop troop;
	public Vector3 pPos;
	public int nAmount;
}

public class DamageEffect : MonoBehaviour {
	public class TroopEffectData {
		/// <summary>
		/// A label lives 1.55 s. Alpha is recomputed only once less than FADE_START_TIME (0.55 s)
		/// remains.
		/// </summary>
		public const float DURATION = 1.55f; 
		public const float FADE_DELAY = 1f;
		public const float FADE_START_TIME = DURATION - FADE_DELAY;
		
		public PuzzleTroop Troop;
		public UILabel DamageLabel;
		public int Damage;
		public float Duration = DURATION;
		public TroopEffectData(PuzzleTroop troop, int damage) {
			Troop = troop;
			Damage = damage;
		}
	}
	/// <summary>
	/// Shared across all DamageEffect instances. ShowDamageText removes an entry when its label
	/// expires.
	/// </summary>
	public static List<TroopEffectData> ActiveTroops = new List<TroopEffectData>();

	public GameObject TrailEffectPrefab;
	public GameObject DamageTextPrefab;
	public float Speed = 0.025f;
	private PuzzlePlayer pPlayer;
	private Vector3 pStartPoint;
	private DamageEffectData[] pDamageToDisplay;

	private Vector3 Position { get; set; }
	
	private PuzzleUI PuzzleUI { get { return pPlayer.PuzzleUI; } }

	/// <summary>
	/// Entry point. Init must run before PlayEffect, which reads the player, the start point and
	/// the damage array.
	/// </summary>
	public void Init(PuzzlePlayer pPlayer, Vector3 pStartPoint, DamageEffectData[] pDamageToDisplay) {
		this.pPlayer = pPlayer;
		this.pStartPoint = pStartPoint;
		this.pDamageToDisplay = pDamageToDisplay;
		transform.localPosition = Vector3.zero;
		Position = pStartPoint;
		StartCoroutine(PlayEffect());
	}
	
	IEnumerator PlayEffect()
	{
		Position = pStartPoint;
		int nIndex = 0;
		float fSpeed = Speed;
		float fTime = fSpeed * 4;

		pStartPoint = new Vector3(Position.x, Position.y);
		while (true) {
			float duration = 0.3f;
			// Applies damage for the entry the previous trail was aimed at, so a hit shows only
			// after its trail has flown. On the first pass nIndex is 0 and nothing is applied yet.
			if (nIndex > 0 && nIndex <= pDamageToDisplay.Length && pDamageToDisplay[nIndex - 1] != null) {
                PuzzleTroop troop = pDamageToDisplay[nIndex - 1].troop;
                troop.UpdateHealthDisplay();

                TroopEffectData data = ActiveTroops.Find(e => e.Troop == troop);
                // If the troop still has a label that has not started fading, the new amount is
                // appended on a new line and the timer resets to the full 1.55 s instead of
                // stacking a second label.
                if(data != null && data.Duration > TroopEffectData.FADE_START_TIME) {
                    data.Damage = -pDamageToDisplay[nIndex - 1].nAmount;
                    data.DamageLabel.TextId(data.DamageLabel.GetText() + "\n" + data.Damage);
                    data.DamageLabel.alpha = 1f;
                    data.Duration = TroopEffectData.DURATION;
                } else {
                    data = new TroopEffectData(troop, -pDamageToDisplay[nIndex - 1].nAmount);
				    ActiveTroops.Add(data);
				    StartCoroutine(ShowDamageText(-pDamageToDisplay[nIndex - 1].nAmount, pDamageToDisplay[nIndex - 1].pPos, data));
                }
			}
			// Moves nIndex forward to the next non-null entry. If none is found, nIndex stays put
			// and the null or range check below ends the loop.
			for (int i = nIndex; i < 4; i++) {
				if (pDamageToDisplay[i] != null) {
					nIndex = i;
					break;
				}
			}
			if (nIndex < pDamageToDisplay.Length && pDamageToDisplay[nIndex]!= null) {
				float x = Mathf.Abs(Position.x - pDamageToDisplay[nIndex].pPos.x);
				float y = Mathf.Abs(Position.y - pDamageToDisplay[nIndex].pPos.y);
				float range = Mathf.Sqrt(x * x + y * y);

				// Flight time scales with distance. For example, 400 units at Speed 0.025 gives
				// 0.1 s, divided by 4 after the first hop and clamped to at least 0.1 s.
				fTime = range / 100 * fSpeed;
				if (nIndex > 0) {
					fTime /= 4;
				}
				if (fTime < 0.1f) {
					fTime = 0.1f;
				}
				// The middle point sits 50 units left of the straight-line midpoint, so the trail
				// bows.
				Vector3 pMiddlePoint = new Vector3((pDamageToDisplay[nIndex].pPos.x + pStartPoint.x) / 2 - 50,
					(pDamageToDisplay[nIndex].pPos.y + pStartPoint.y) / 2);
				List<TrailEffect.TrailData> packet = new List<TrailEffect.TrailData>();
				packet.Add(new TrailEffect.TrailData() {pPoint = pStartPoint, fTime = fTime});
				packet.Add(new TrailEffect.TrailData() {pPoint = pMiddlePoint, fTime = fTime});
				packet.Add(new TrailEffect.TrailData() {pPoint = new Vector3(pDamageToDisplay[nIndex].pPos.x, pDamageToDisplay[nIndex].pPos.y)});
				// Waits for both segments of the trail before handling the hit.
				duration = fTime * 2;
				GameObject trail = PuzzleUI.CreateGameObject(TrailEffectPrefab, PuzzleUI.transform);
				TrailEffect trailEffect = trail.GetComponent<TrailEffect>();
				trailEffect.Init(packet, 51, false);
				nIndex++;

				// The next hop starts where this one landed.
				pStartPoint = packet[packet.Count - 1].pPoint;

				if(fTime == 0.2f)
					fTime = 0.1f;
			}
			else {
				break;
			}
			yield return new WaitForSeconds(duration);
		}

		for(int i = 0; i < pDamageToDisplay.Length; i++) {
			if (pDamageToDisplay[i] != null && pDamageToDisplay[i].troop != null) {
				pDamageToDisplay[i].troop.UpdateHealthDisplay();
			}
		}
		
		yield return new WaitForSeconds(2.0f);
		// Labels are children of this object, so destroying it earlier would remove them while
		// they are still showing.
		while (ActiveTroops.Exists(e => e.DamageLabel != null && e.DamageLabel.transform.IsChildOf(transform))) {
			yield return null;
		}
		gameObject.SafeDestroy();
	}
	
	/// <summary>
	/// Creates the label under this object and registers it in effectData. It then counts Duration
	/// down each frame, where PlayEffect may reset it, and destroys the label and its list entry
	/// when the time runs out.
	/// </summary>
	IEnumerator ShowDamageText(int value, Vector3 position, TroopEffectData effectData)
	{
		GameObject textEffect = PuzzleUI.CreateGameObject(DamageTextPrefab, transform);
		UILabel textLabel = textEffect.GetComponent<UILabel>();
		textLabel.TextId(value.ToString());
		textLabel.depth = 100;
		textLabel.transform.localPosition = position;
		effectData.DamageLabel = textLabel;
	
		//play damaging effect
		if(pPlayer.PuzzleUI.EffectMeleeAttackPrefab) {
			ParticleEffect.Create(pPlayer.PuzzleUI.EffectMeleeAttackPrefab, textLabel.transform, textLabel, textLabel.depth);
		}
		
		while(effectData.Duration > 0f) {
			if(effectData.Duration < TroopEffectData.FADE_START_TIME) {
				textLabel.alpha = (effectData.Duration - TroopEffectData.FADE_DELAY) / TroopEffectData.FADE_START_TIME;
			}
			effectData.Duration -= Time.deltaTime;
			yield return null;
		}
	
		textEffect.SafeDestroy();
		ActiveTroops.Remove(effectData);
	}
}
