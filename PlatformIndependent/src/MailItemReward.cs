/*
 * Holds references to an icon texture and a value label.
 */
using UnityEngine;

public class MailItemReward : MonoBehaviour
{
    public UITexture Icon;
    public UILabel Value;
}
