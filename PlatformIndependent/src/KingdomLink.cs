/*
 * Holds one kingdom id, the ids of the kingdoms linked to it, and a level.
 */
using Newtonsoft.Json;

public class KingdomLink {
    public int Kingdom;
    public int[] Links;
    public int Level;
}
