/*
 * Plain data holder pairing a kingdom id, a collection time and gold.
 */
using UnityEngine;

public class CollectionData
{
    public int KingdomId;
    public long CollectionTime;
    public int Gold;
}
