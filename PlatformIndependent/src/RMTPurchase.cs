/// <summary>
/// Pairs a purchase id string with a quantity.
/// </summary>
public class RMTPurchase
{
	public string Id;
	public int Quantity;
}
