/*
 * Pairs starting and current gem weights per colour; both dictionaries are null until assigned.
 */
using System.Collections.Generic;

public class GemWeightDataSet
{
    public Dictionary<GemColor, int> InitialGemWeightings;
    public Dictionary<GemColor, int> GemWeightings;
}
