/// <summary>
/// Help dialog that fills its size labels on Start. Index 0 shows the full download and index 1 the
/// partial one, each divided by 1048576 (1024 × 1024) to give megabytes to two decimals. Confirm
/// and back both close it through OnBackButtonEvent.
/// </summary>
public class DownloadHelpMenu : GWMenu
{
	
	public UILabel[] SizeLabels;
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsConfirmButton || controllerEvent.IsBackButton)
		{
			OnBackButtonEvent(null);
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}
	
	#region Unity lifecycle

	void Start()
	{
		SizeLabels[2].TextId("[ALREADY_DOWNLOADED]");
		SizeLabels[1].text = (HelperFunctions.LocalizeFloat((float)GWAssetManager.Inst.GetAllAssetDownloadSize(GWAssetManager.DownloadAllType.Some) / 1048576f, '0', 2)) + "MB";
		SizeLabels[0].text = HelperFunctions.LocalizeFloat((float)GWAssetManager.Inst.GetAllAssetDownloadSize(GWAssetManager.DownloadAllType.All) / 1048576f, '0', 2) + "MB";
	}

	#endregion
}
