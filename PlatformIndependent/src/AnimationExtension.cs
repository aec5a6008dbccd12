/*
 * Looks up an Animation's states by a substring of their name, returning the first match, its
 * name, or playing it.
 */
using UnityEngine;

public static class AnimationExtension
{
    public static AnimationState FindClipContaining(this Animation animation, string searchName)
    {
        foreach (AnimationState animationState in animation)
        {
            // Case-sensitive match; the first state in enumeration order wins, and no match gives
            // null.
            if (animationState.name.Contains(searchName))
            {
                return animationState;
            }
        }
		return null;
    }

	public static string FindClipNameContaining(this Animation animation, string searchName)
	{
		AnimationState state = animation.FindClipContaining(searchName);

		// No match yields an empty name, not null.
		return state == null ? string.Empty : state.name;
	}

	public static bool PlayContaining(this Animation animation, string searchName)
	{
		return animation.Play(animation.FindClipNameContaining(searchName));
	}
}
