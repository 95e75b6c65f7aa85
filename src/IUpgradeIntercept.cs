/// <summary>
/// Takes the resources an upgrade's impulse commands grant, in place of the plain delivery to the
/// game, so the giver can show where they come from.
/// </summary>
public interface IUpgradeIntercept {

	void Intercept(ResourceSet set);
}
