/*
 * Once Start runs, Sprite shows each name in SpriteNames in turn for SpriteDisplayTime seconds,
 * wrapping to the first; without a sprite or names nothing happens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CycleSprite : MonoBehaviour 
{	
	public float SpriteDisplayTime = 1.0f;
    
    public UISprite Sprite;
    public List<string> SpriteNames = new List<string>();
    
    void Start ()
    {
        StartCoroutine(StartCycling());
    }
	
	IEnumerator StartCycling ()
	{
        if (Sprite == null || SpriteNames == null || SpriteNames.Count < 1)
        {
            yield break;
        }
        
        int spriteIndex = 0;
        
        while (true)
        {
            Sprite.spriteName = SpriteNames[spriteIndex];
            
            // A new wait each pass, so a changed SpriteDisplayTime applies from the next sprite.
            yield return new WaitForSeconds(SpriteDisplayTime);
            
            spriteIndex = (spriteIndex + 1) % SpriteNames.Count;
        }
    }
}
