/// <summary>
/// Menu for an open web view: it consumes every controller event, and back closes both menu and web
/// view.
/// </summary>
public class WebViewMenu : GWMenu
{
	public UISprite Background;

	void Start()
	{

	}

	public override void OnPush()
	{
		base.OnPush();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsBackButton)
		{
			CloseMenu();
			return true;
		}
			
		return true;
	}

	public override void CloseMenu ()
	{
		GWGameState.Inst.WebViewMgr.CloseWebView ();
		base.CloseMenu ();
	}
}
