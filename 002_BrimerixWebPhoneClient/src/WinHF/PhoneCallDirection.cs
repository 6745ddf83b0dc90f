namespace WinHF
{
	/// <summary>
	/// Who started the call, with the names and numbers of Windows' own phone-call direction.
	/// </summary>
	public enum PhoneCallDirection
	{
		Unknown = 0,
		Incoming = 1,
		Outgoing = 2
	}
}
