/// <summary>
/// Something whose colour can be tinted and later given back.
/// </summary>
public interface ITintable
{
}
