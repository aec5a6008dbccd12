/// <summary>
/// Holds one trophy's id, name, description and whether it has been awarded.
/// </summary>
public class GWTrophy
{
	public GWTrophy ()
	{
	}

	public GWTrophy (int id, string name, string description)
	{
		Id = id;
		Name = name;
		Description = description;
	}
	
	public int Id { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public bool Awarded { get; set; }
}
