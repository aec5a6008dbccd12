/// <summary>
/// Holds rune requirements for one troop as rows, and picks a row by how many traits are already
/// owned.
/// </summary>
[System.Serializable]
public class TraitRecipe
{
    public int Troop;
    public string ClassCode;
    public Rune[][] Runes;

    /// <summary>
    /// A count of zero or less gives row 0, and a count at or past the number of rows gives null.
    /// Example: with 3 rows, 2 gives row 2 and 3 gives null.
    /// </summary>
    public Rune[] GetRunes(int ownedTraits)
    {
        if (ownedTraits <= 0)
        {
            return Runes[0];
        }

        if(ownedTraits >= Runes.Length)
        {
            return null;
        }

        return Runes[ownedTraits];
    }

    public override string ToString()
    {
        return base.ToString() + " - " + Troop;
    }

    public class Rune
    {
        public int Id;
        public int Required;

        public Rune(){}

        public Rune(Rune otherRune)
        {
            Id = otherRune.Id;
            Required = otherRune.Required;
        }
    }
}
