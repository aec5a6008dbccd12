/*
 * Serializable wrapper so Unity-serialized fields can hold a RewardType value.
 */
using UnityEngine;

[System.Serializable]
public class RewardTypeEnumClass : SerializableEnum<RewardType>
{
}
