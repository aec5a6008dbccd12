using UnityEngine;

/// <summary>
/// Button showing an avatar over its kingdom backdrop, with a name and a selection highlight.
/// </summary>
public class AvatarPortrait : GWButton
{
	public Avatar AvatarPrefab;						// prefab used to create Avatar
	public UILabel NameLabel;
	public UITexture AvatarBackground;				// background behind the avatar
	public Transform AvatarAnchor;
	public float AvatarScale;                       // scale of Avatar within this GW prefab

	public UIPanel AvatarMask;						// panel masking the avatar itself
	
	public UISprite SelectedHighlight;

	// Use this for initialization
	public void Init ( AvatarData portraitAvatarData, string backgroundKingdomFilebase, string avatarName, int parentPanelDepth ) 
	{
		// set up name label
		NameLabel.text = avatarName;
				
		// get the texture for the kingdom
		string filebase = HelperFunctions.GetHeroBackdropTextureName(backgroundKingdomFilebase);
		GWMaster.Inst.StartCoroutine(HelperFunctions.SetCardTextureAndCalculateUVs(AvatarBackground, filebase, TroopCard.CardStyles.LargeTroop));
		   
		// set up Avatar image
		GameObject avatarPrefab = HelperFunctions.CreatePoolableGameObject(AvatarPrefab.gameObject, AvatarAnchor);
		// If the pooled avatar cannot be created, the method stops before setting the scale or the
		// mask depth.
		if (avatarPrefab == null)
		{
			Debug.LogError("Failed to create avatar");
			return;
		}

		Avatar avatar = avatarPrefab.GetComponent<Avatar>();
		// The scale must be set before Init so the avatar is created at that size.
		avatar.InitialScale = AvatarScale;
		avatar.Init(portraitAvatarData);

		// assign the mask
		AvatarMask.depth += parentPanelDepth;
	}

	// change the avatars highlighted state
	public void SetHighlighted( bool highlighted )
	{
		SelectedHighlight.gameObject.SetActive(highlighted);
	}
}
