namespace WinHF
{
	/// <summary>
	/// The state of a call, with the names and numbers of Windows' own phone-call status, so the
	/// front end may send it by name or by number.
	/// </summary>
	public enum PhoneCallStatus
	{
		Lost = 0,
		Incoming = 1,
		Dialing = 2,
		Talking = 3,
		Held = 4,
		Ended = 5
	}
}
