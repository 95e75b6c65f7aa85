/// <summary>
/// Caches the last shown values so label strings are rebuilt only when a number changes.
/// </summary>
public struct DT_GameResource
{
	public readonly DynamicText R0;
	public readonly DynamicText R1;
	public readonly DynamicText R2;

	public readonly DynamicText R0I;
	public readonly DynamicText R0IM;

	public readonly DynamicText R0Name;
	public readonly DynamicText R1Name;
	public readonly DynamicText R2Name;

	/// <summary>
	/// -1 forces the first SetValues to write every label.
	/// </summary>
	float _res0A;
	float _res1A;
	float _res2A;
	/// <summary>
	/// Last shown values of R0I and R0IM; both come from game-wide income.
	/// </summary>
	float _res0I;
	float _res0IM;

	public DT_GameResource(DynamicTextSet set) : this(
		set.GetDynamic("R0"),
		set.GetDynamic("R1"),
		set.GetDynamic("R2"),
		set.GetDynamic("R0I"),
		set.GetDynamic("R0IMin"),
		set.GetDynamic("R0Name"),
		set.GetDynamic("R1Name"),
		set.GetDynamic("R2Name")
	)
	{ ; }

	/// <summary>
	/// Constructs a new instance of the DT_GameResource type.
	/// </summary>
	/// <param name="r0">The R0.</param>
	/// <param name="r1">The R1.</param>
	/// <param name="r2">The R2.</param>
	/// <param name="r0I">The R0I.</param>
	/// <param name="r0IM">The R0IM.</param>
	/// <param name="r0Name">Name of the R0.</param>
	/// <param name="r1Name">Name of the R1.</param>
	/// <param name="r2Name">Name of the R2.</param>
	public DT_GameResource(DynamicText r0, DynamicText r1, DynamicText r2, DynamicText r0I, DynamicText r0IM, DynamicText r0Name, DynamicText r1Name, DynamicText r2Name)
	{
		this.R0 = r0;
		this.R1 = r1;
		this.R2 = r2;

		this.R0I = r0I;
		this.R0IM = r0IM;

		this.R0Name = r0Name;
		this.R1Name = r1Name;
		this.R2Name = r2Name;

		this._res0A = -1;
		this._res1A = -1;
		this._res2A = -1;
		this._res0I = -1;
		this._res0IM = -1;
	}

	//==========[ PROPERTIES ]==========
	/// <summary>
	/// Gets whether the binding structure is valid.
	/// </summary>
	public bool IsValid { get { return this.R0.Set != null; } }

	//==========[ METHODS ]==========
	public void SetValues(Game game)
	{
		// Setting resource names.
		if (this.R0Name.IsValid) this.R0Name.SetValue(game.Resources[0].Name);
		// Resources must have at least three entries.
		if (this.R1Name.IsValid) this.R1Name.SetValue(game.Resources[1].Name);
		if (this.R2Name.IsValid) this.R2Name.SetValue(game.Resources[2].Name);

		// Setting Amount
		if (this.R0.IsValid)
		{
			float amnt = (float)game.Resources[0].GetDisplayAmount(true);
			if (UIGame.ChangedValue(ref _res0A, amnt))
			{
				this.R0.SetValue(UIGame.StringifyValue(amnt));
			}
		}
		if (this.R1.IsValid)
		{
			float amnt = (float)game.Resources[1].GetDisplayAmount(true);
			if (UIGame.ChangedValue(ref _res1A, amnt))
			{
				this.R1.SetValue(UIGame.StringifyValue(amnt));
			}
		}
		if (this.R2.IsValid)
		{
			float amnt = (float)game.Resources[2].GetDisplayAmount(true);
			if (UIGame.ChangedValue(ref _res2A, amnt))
			{
				this.R2.SetValue(UIGame.StringifyValue(amnt));
			}
		}

		// Setting Income
		if (this.R0I.IsValid || this.R0IM.IsValid)
		{
			float inc = game.EstimateIncomePerSecond();
			// The income values are passed with the flag set, unlike the resource amounts.
			if (UIGame.ChangedValue(ref _res0I, inc, true))
			{
				this.R0I.SetValue(UIGame.StringifyValue(inc, true));
			}

			// Per-minute income is 60 times the per-second rate, so 2.5/s shows as 150.
			if (UIGame.ChangedValue(ref _res0IM, inc * 60, true))
			{
				this.R0IM.SetValue(UIGame.StringifyValue(inc * 60, true));
			}
		}
	}
}
