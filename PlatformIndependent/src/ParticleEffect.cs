/*
 * Spawns pooled particle effects, restarts their particle systems and sets each one's z so the
 * effects layer on top of one another. It also returns each effect to the pool after LifeTime
 * seconds. The Create overloads all end in the four-argument one, which can also set the depth of
 * the target widget. The static EffectDepth counter is shared by every instance, so each new
 * effect's systems sit further forward until the counter wraps.
 */
using UnityEngine;

public class ParticleEffect : RenderQueueModifier
{
    public ParticleSystem[] ParticleSystems;
    public float LifeTime = 1f;

    private static int EffectDepth = 200;
    private static float RootScale = -1;
    private const int EffectDepthStep = 50;
    private const int MaxEffectDepth = 3000;
    private const int MinEffectDepth = 200;
    private const float RootScaleMultiplier = 1f;

    private float timer;

    public static ParticleEffect Create(ParticleEffect effectPrefab, Transform parent, int depth)
    {
        // The target widget is taken from the prefab's own m_target.
        return Create(effectPrefab, parent, effectPrefab.m_target, depth);
    }

    /// <summary>
    /// Keeps the widget's depth; pitch turns the effect about its x axis, in degrees.
    /// </summary>
    public static ParticleEffect Create(ParticleEffect effectPrefab, Transform parent, UIWidget widget, float pitch = 0f)
    {
        // Passing -1 as the depth leaves the widget's existing depth alone.
        ParticleEffect particleEf = Create(effectPrefab, parent, widget, -1);
        if (particleEf != null && pitch != 0f)
        {
            particleEf.transform.localEulerAngles = new Vector3(pitch, 0f, 0f);
        }
        return particleEf;
    }

    public static ParticleEffect Create(ParticleEffect effectPrefab, Transform parent, UIWidget targetWidget, int depth)
    {
        GameObject go = HelperFunctions.CreatePoolableGameObject(effectPrefab.gameObject, parent);
        ParticleEffect particleEf = go.GetComponent<ParticleEffect>();

        if (particleEf != null)
        {
            // A negative depth, or a missing widget, keeps the widget's current depth.
            if (depth >= 0 && targetWidget != null)
            {
                targetWidget.depth = depth;
            }

            particleEf.m_target = targetWidget;
        }

        return particleEf;
    }

    public static void Destroy(ParticleEffect particleEffect)
    {
        ObjectPoolController.Destroy(particleEffect.gameObject);
    }

    // Use this for initialization
    void Awake()
    {
        InitEffect();
    }

    void Update()
    {
        timer += Time.deltaTime;

        // A LifeTime of 0 or less disables the timed return to the pool.
        if (LifeTime > 0 && timer >= LifeTime)
        {
            ObjectPoolController.Destroy(gameObject);
        }
    }

    void InitEffect()
    {
        if (ParticleSystems == null || ParticleSystems.Length == 0)
        {
            ParticleSystems = GetComponentsInChildren<ParticleSystem>();
        }

        if (ParticleSystems != null)
        {
            // RootScale starts at -1 as an unset marker, so the UI root's x scale is read once and
            // then shared by every instance.
            if (RootScale < 0)
            {
                RootScale = GWMenuSuperSystem.Inst.UIRoot.transform.localScale.x * RootScaleMultiplier;
            }

            // Advances the shared counter by 50 and wraps it: 2950 becomes 3000 % 3000 = 0, which
            // is then raised to the 200 floor.
            EffectDepth = Mathf.Max(MinEffectDepth, (EffectDepth + EffectDepthStep) % MaxEffectDepth);

            for (int i = 0; i < ParticleSystems.Length; i++)
            {
                if (ParticleSystems[i] == null)
                {
                    Debug.LogWarning("Particle system " + i + " was null for " + this.GetNameSafe() + " . Did you forget to add it to the Particle Systems array?");
                    continue;
                }

                // Stopping first makes Play restart the system from the beginning rather than
                // continue a running one.
                ParticleSystems[i].Stop();

                ParticleSystems[i].gameObject.SetActive(true);
                ParticleSystems[i].Play();

                Transform particleTransform = ParticleSystems[i].transform;
                // Each system gets a further 50 steps: with EffectDepth 250 and RootScale 0.002,
                // the first system gets (300)*0.002 = 0.6 and the next gets 0.7. These increments
                // are not wrapped until the next InitEffect.
                float targetZValue = (EffectDepth += EffectDepthStep) * RootScale;

                // Only z is changed, at the end of the frame, and x and y are kept from that
                // moment; particleTransform is a per-iteration local, so each closure moves its
                // own system.
                HelperFunctions.DoActionAtEndOfFrame(() =>
                {
                    Vector3 p = particleTransform.position;
                    p.z = targetZValue;
                    particleTransform.position = p;
                });
            }
        }

        timer = 0;
    }
}
