using System.Collections;

using UnityEngine;

/// <summary>
/// Extends UnityEngine.Animation, pretty self explanatory
/// </summary>
public static class AnimationExtensions
{
    /// <summary>
    /// Returns a coroutine that will wait while the current animation is playing
    /// </summary>
    /// <param name="_this"></param>
    /// <returns></returns>
    public static IEnumerator WhilePlaying(this Animation _this)
    {
        // The loop yields once before checking, so it always waits at least one frame, even when
        // nothing is playing.
        do
        {
            yield return null;
        } while (_this.isPlaying);
    }

    public static IEnumerator WhilePlaying(this Animation _this, string clip_name)
    {
        do
        {
            yield return null;
        } while (_this.IsPlaying(clip_name));
    }

    public static IEnumerator WhilePlaying(this Animation _this,
        AnimationClip clip, PlayMode mode = PlayMode.StopAll)
    {
        if (clip == null)
        {
            Debug.LogError("No AnimationClip specified.");
            // Returns null, not an empty routine, so a caller that yields on the result waits only
            // one frame.
            return null;
        }

        // The clip is added under its own name only if it is missing, so another clip already
        // using that name is played instead.
        if (_this.GetClip(clip.name) == null)
        {
            _this.AddClip(clip, clip.name);
        }

        _this.Play(clip.name, mode);

        return WhilePlaying(_this, clip.name);
    }
}
