/*
 * Holds a named, typed amount of virtual currency in public fields.
 */
using UnityEngine;

public class VirtualCurrency
{
    public string virtualCurrencyName;
    public int    virtualCurrencyAmount;
    public string virtualCurrencyType;
    public VirtualCurrency()
    {        
        
    }
}
