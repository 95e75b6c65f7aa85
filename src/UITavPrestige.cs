/*
 * A tavern tab that frames a chosen shield with its own camera and shows the prestige count.
 * Initialise stores the shield's index in the tavern's shield array. Activate places ShieldCamera
 * 4 units back from that shield along the camera's forward axis and adds the camera to the
 * tavern's camera overrides. Deactivate removes it again. Initialise has to run before Activate,
 * because SelectedItem decides which shield is framed.
 */
using UnityEngine;

public class UITavPrestige : UITab
{
    [System.NonSerialized]
    public UITavern TavernUI;
    public DynamicTextSet DynamicText;
    public Camera ShieldCamera;
    private int SelectedItem;

    public void Initialise(EShield shield)
    {
        SelectedItem = ArrayExt.IndexOf(Singleton<Game>.Instance.Tavern.Tavern.Shields, shield);
    }

    public new void Awake()
    {
        base.Awake();
        DynamicText.Initialise();
        TavernUI = GetComponentInParent<UITavern>();
    }

    public new void Update()
    {
        base.Update();
        DynamicText.SetDynamic("PCount", Game.Instance.Stats.PrestigeCount);
        DynamicText.Push();
    }

    public override void Activate()
    {
        Game gs = Game.Instance;
        WTavern wt = gs.Tavern;
        EShield shieldComponent = wt.Tavern.Shields[SelectedItem];
        ShieldCamera.transform.position = shieldComponent.transform.position + ShieldCamera.transform.forward * -4;

        base.Activate();
        TavernUI.Tavern.CameraOverrides.Add(ShieldCamera);
    }

    public override void Deactivate()
    {
        TavernUI.Tavern.CameraOverrides.Remove(ShieldCamera);
        base.Deactivate();
    }
}
