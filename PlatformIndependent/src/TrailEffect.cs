using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A glowing dot that flies along a short path and leaves a trail behind it (mana and damage
/// trails in battle), or that simply sits on a moving parent (the loading screen). When the path
/// ends the trail is left to fade for its own length, and the object then goes back to the pool.
/// </summary>
public class TrailEffect : MonoBehaviour
{
    /// <summary>
    /// One point of the path. fTime is how long the flight from this point to the next takes, so
    /// the last point's time is not used.
    /// </summary>
    public class TrailData
    {
        public Vector3 pPoint;
        public float fTime;
    }

    public TrailRenderer TrailRenderer;

    /// <summary>
    /// The head of the trail; optional.
    /// </summary>
    public UISprite Sprite;

    private List<TrailData> Path;
    private bool Loop;
    private Coroutine PathCoroutine;

    /// <summary>
    /// Flies the path with the look the prefab already has.
    /// </summary>
    public void Init(List<TrailData> path, int depth, bool loop)
    {
        SetDepth(depth);
        StartPath(path, loop);
    }

    /// <summary>
    /// Flies the path with the given head sprite and colour.
    /// </summary>
    public void Init(List<TrailData> path, string spriteName, Color color, int depth, bool loop)
    {
        SetLook(spriteName, color);
        SetDepth(depth);
        StartPath(path, loop);
    }

    /// <summary>
    /// No path: the trail stays where its parent puts it, trailTime seconds long, until the owner
    /// removes it. loop keeps it alive like a looping path would.
    /// </summary>
    public void Init(string spriteName, Color color, float trailTime, int depth, bool loop)
    {
        SetLook(spriteName, color);
        SetDepth(depth);
        if (TrailRenderer != null)
        {
            TrailRenderer.time = trailTime;
            TrailRenderer.Clear();
        }
        Loop = loop;
        Path = null;
    }

    private void SetLook(string spriteName, Color color)
    {
        if (Sprite != null)
        {
            if (!string.IsNullOrEmpty(spriteName))
            {
                Sprite.spriteName = spriteName;
            }
            Sprite.color = color;
        }
        if (TrailRenderer != null)
        {
            TrailRenderer.startColor = color;
            // The tail fades out to the same colour with no alpha.
            TrailRenderer.endColor = new Color(color.r, color.g, color.b, 0f);
        }
    }

    private void SetDepth(int depth)
    {
        if (Sprite != null)
        {
            Sprite.depth = depth;
        }
    }

    private void StartPath(List<TrailData> path, bool loop)
    {
        Path = path;
        Loop = loop;
        if (PathCoroutine != null)
        {
            StopCoroutine(PathCoroutine);
        }
        PathCoroutine = StartCoroutine(FlyPath());
    }

    private IEnumerator FlyPath()
    {
        if (Path == null || Path.Count == 0)
        {
            yield break;
        }

        do
        {
            transform.localPosition = Path[0].pPoint;
            // A reused (pooled) trail must not draw a line from where it was last time.
            if (TrailRenderer != null)
            {
                TrailRenderer.Clear();
            }

            if (Path.Count == 3)
            {
                // Start, bend and end: the middle point pulls the flight into a curve.
                float duration = Path[0].fTime + Path[1].fTime;
                float elapsed = 0f;
                while (elapsed < duration)
                {
                    elapsed += Time.deltaTime;
                    float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
                    float u = 1f - t;
                    transform.localPosition = Path[0].pPoint * (u * u) + Path[1].pPoint * (2f * u * t) + Path[2].pPoint * (t * t);
                    yield return null;
                }
            }
            else
            {
                for (int i = 0; i + 1 < Path.Count; i++)
                {
                    float duration = Path[i].fTime;
                    float elapsed = 0f;
                    while (elapsed < duration)
                    {
                        elapsed += Time.deltaTime;
                        transform.localPosition = Vector3.Lerp(Path[i].pPoint, Path[i + 1].pPoint, duration > 0f ? elapsed / duration : 1f);
                        yield return null;
                    }
                }
            }
            transform.localPosition = Path[Path.Count - 1].pPoint;

            // A looping path with no flight time would otherwise never give the frame back.
            if (Loop)
            {
                yield return null;
            }
        }
        while (Loop);

        // The tail needs its own length to catch up with the head before the object goes.
        float fade = TrailRenderer != null ? TrailRenderer.time : 0f;
        if (fade > 0f)
        {
            yield return new WaitForSeconds(fade);
        }
        PathCoroutine = null;
        ObjectPoolController.Destroy(gameObject);
    }
}
