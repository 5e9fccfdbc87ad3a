/// <summary>
/// Rematch state: nobody, either side, both sides, or rematch not available.
/// </summary>
public enum RematchStatus
{
	None,
	Player,
	Enemy,
	Both,
	NotAvailable
}
