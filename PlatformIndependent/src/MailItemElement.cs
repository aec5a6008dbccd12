
/// <summary>
/// Shows one mail entry in a list: title, message, an expiry or collected-ago label, an icon and an
/// attachment marker, plus a highlight tied to IsActive. InitMailData fills the entry from MailData
/// and calls Start itself, so the highlight is set up even before Unity runs Start. The IsStarted
/// guard makes the later call harmless. Init keeps the parent as a MailMenu, which OpenMailItem
/// asks to open this mail.
/// </summary>
public class MailItemElement : GWButtonDraggable {
	public ButtonHighlight Hightlight;
	public UISprite MailIcon;
	public UISprite AttachIcon;
	public UILabel Title;
	public UILabel Message;
	public UILabel Expires;

    private bool _IsActive;
    private bool IsStarted { get; set; }

    public MailData MailData { get; set; }
    protected MailMenu ParentMailMenu { get; set; }

    public bool IsActive {
        get { return _IsActive; }
        set {
            _IsActive = value;
            // Each set also switches the highlight to match.
            Hightlight.Active = value;
        }
    }

    [JetBrains.Annotations.UsedImplicitly]
    void Start() {
        if(IsStarted) {
            return;
        }

        IsStarted = true;
        Hightlight.Init(false);
        IsActive = false;
    }

    public override void Init(GWMenuElement parent) {
        base.Init(parent);

        // Null when the parent is not a MailMenu, in which case OpenMailItem only logs a warning.
        ParentMailMenu = parent as MailMenu;
    }

    public void InitMailData(MailData mailData, bool isCollectedMail){
        Start();

        MailData = mailData;

        Title.text = MailData.GetTitle();
        Message.text = MailData.GetMessage();

        // For collected mail this is the time since collection; otherwise it is the time until
        // expiry. An expired mail gives a negative span that falls through to minutes, and mail
        // with no expiry (EndTime 0) shows no expiry label.
        var timeTillExpiration = isCollectedMail ? GWGameState.Inst.ServerTime - mailData.CollectedDateTime : mailData.EndDateTime - GWGameState.Inst.ServerTime;
        var expireLabelPrefix = isCollectedMail ? "[COLLECTED_AGO" : "[EXPIRES_IN";

        if(!isCollectedMail && mailData.EndTime == 0) {
			Expires.text = string.Empty;
        } else if(timeTillExpiration.Days > 0) {
			Expires.TextId(expireLabelPrefix + "_DAYS]", timeTillExpiration.Days);
        } else if(timeTillExpiration.Hours > 0) {
			Expires.TextId(expireLabelPrefix + "_HOURS]", timeTillExpiration.Hours);
        } else {
			Expires.TextId(expireLabelPrefix + "_MINUTES]", timeTillExpiration.Minutes);
        }

        if(MailIcon) {
            var spriteName = MailData.GetMailIconSpriteName(mailData, isCollectedMail);
            // An empty sprite name keeps the icon's current sprite.
            if(!string.IsNullOrEmpty(spriteName)) {
                MailIcon.spriteName = spriteName;
            }
        }

        if(AttachIcon) {
            AttachIcon.gameObject.SetActive(mailData.HasRewards());
        }
    }

    public void OpenMailItem() {
        if(ParentMailMenu != null) {
            ParentMailMenu.OpenMail(this);
        } else {
            Debug.LogWarning("ParentMailMenu is null");
        }
    }
}
