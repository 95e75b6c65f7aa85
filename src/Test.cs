/*
 * Each frame writes timer text, resource figures and the stage name into a DynamicTextSet, then
 * pushes it; Awake initialises the set before any of this runs.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
	//==========[ VARIABLES ]==========
	public DynamicTextSet DynamicText;
	DT_GameResource dtResources;

	public void Awake()
	{
		// Initialising texts.
		this.DynamicText.Initialise();
	}

	public void Update()
	{
		//==========
		// Acquiring stage.
		World w = Singleton<Game>.Instance.World;
		Stage stage = w == null ? null : w.Stage;

		//==========
		// Setting numbers.
		this.DynamicText.SetDynamic("Number", Time.time.ToString("0.00") + " ");
		this.DynamicText.SetDynamic("Number2", Time.time.ToString("0.000") + " ");

		//==========
		// Binding resources
		if (!this.dtResources.IsValid)
		{
			// The binding is built here whenever IsValid finds no set behind R0, and is otherwise
			// reused across frames.
			this.dtResources = new DT_GameResource(DynamicText);
		}
		this.dtResources.SetValues(Singleton<Game>.Instance);

		//==========
		// Setting the stage name.
		this.DynamicText.SetDynamic("StageName", stage == null ? string.Empty : stage.name);

		//==========
		// Pushing all dynamic texts.
		DynamicText.Push();
	}
}
