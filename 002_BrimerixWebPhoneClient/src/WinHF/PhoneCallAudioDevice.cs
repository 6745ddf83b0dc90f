namespace WinHF
{
	/// <summary>
	/// Where the call's audio plays, with the names and numbers of Windows' own phone-call audio
	/// device: LocalDevice is this PC, RemoteDevice the phone.
	/// </summary>
	public enum PhoneCallAudioDevice
	{
		Unknown = 0,
		LocalDevice = 1,
		RemoteDevice = 2
	}
}
