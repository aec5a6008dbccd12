/// <summary>
/// Raid boss step gacha tab: every member only forwards to the base tab, so all of its behaviour is
/// the base class's.
/// </summary>
public class RaidBossStepGachaTab : LiveEventsStepGachaTab
{
    public override int GetPurchaseIndex()
    {
        return base.GetPurchaseIndex();
    }

    protected override void OnPurchaseStart(bool shouldClose)
    {
        base.OnPurchaseStart(shouldClose);
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }
}
