/// <summary>
/// The menu or tab a DelveMap is shown in.
/// </summary>
public interface DelveMapParent
{
    GWMenu GetParentMenu();
}
