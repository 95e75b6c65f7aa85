/// <summary>
/// Resource currencies are 1-based indices into Game.Resources. Zero and below are special
/// currencies with no entry in the resource table; the five link tasks sit at -6 to -2, the range
/// Game.GetPaymentURL answers.
/// </summary>
public enum Currency
{
	None = 0,
	Unknown = 0,
	Standard = 1,
	Premium = 2,
	Prestige = 3,

	MoreGames = -6,
	Review = -5,
	Facebook = -4,
	Twitter = -3,
	SharkJump = -2,

	IAP = -1,
	Free = -7,
	Deserialize = -8,
}
