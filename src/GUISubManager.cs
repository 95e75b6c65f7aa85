/// <summary>
/// A manager that lives inside a page (tab panels, the dialog layer). It works as any GUIManager;
/// the manager above it reaches it through SendBack.
/// </summary>
public class GUISubManager : GUIManager {
}
