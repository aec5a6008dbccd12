/*
 * Singleton registry that maps a kingdom file base or id to its particle effect prefab. It checks
 * a keyed list of special backgrounds first, then resolves the kingdom's id through KingdomDataMgr
 * and indexes the prefab array by that id.
 */
using UnityEngine;

public class KingdomParticleEffectMgr : MonoBehaviour
{
    public static KingdomParticleEffectMgr Inst;
    public KingdomParticleEffect[] KingdomParticlePrefabs;

    public StringKingdomParticleEffect[] SpecialBackgroundParticlePrefabs = new StringKingdomParticleEffect[ 0 ];
    [System.Serializable]
    public struct StringKingdomParticleEffect
    {
        public string Key;
        public KingdomParticleEffect Value;
    }

    void Awake()
    {
        // The last instance to wake becomes Inst.
        Inst = this;
    }

    /// <summary>
    /// A special-background key match takes priority over the kingdom lookup. Unknown file bases
    /// return null.
    /// </summary>
    public KingdomParticleEffect GetKingdomParticleEffect( string fileBase )
    {
        KingdomParticleEffect result = GetEffectFromDictionary( fileBase );
        if ( result != null )
        {
            return result;
        }

        // KingdomData only exists for some kingdoms
        KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomDataFromFileBase( fileBase );
        if ( kingdomData != null )
        {
            return GetKingdomParticleEffect( kingdomData.Id );
        }
        else
        {
            return null;
        }
    }

    public KingdomParticleEffect GetKingdomParticleEffect( int kingdomId )
    {
        // Kingdom ids are offset by 3000, so id 3005 maps to array slot 5. Ids below 3000 or past
        // the array's end give null.
        int kingdomIndex = kingdomId - 3000;
        return GetKingdomParticleEffectByArrayIndex( kingdomIndex );
    }

    public KingdomParticleEffect GetKingdomParticleEffectByArrayIndex( int kingdomIndex )
    {
        if ( kingdomIndex < 0 || kingdomIndex >= KingdomParticlePrefabs.Length )
        {
            return null;
        }

        return KingdomParticlePrefabs[ kingdomIndex ];
    }

    /// <summary>
    /// Linear search over the keyed list. The first entry with an equal key wins, and no match
    /// gives null.
    /// </summary>
    protected KingdomParticleEffect GetEffectFromDictionary( string key )
    {
        for ( int i = 0; i < SpecialBackgroundParticlePrefabs.Length; i++ )
        {
            if ( SpecialBackgroundParticlePrefabs[ i ].Key == key )
            {
                return SpecialBackgroundParticlePrefabs[ i ].Value;
            }
        }
        return null;
    }
}
