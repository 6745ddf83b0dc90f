namespace WinHF
{
	/// <summary>
	/// Immutable error description; popup says whether it should be shown to the user or only
	/// passed along.
	/// </summary>
	public class HandsfreeError
	{
		public bool popup { get; }
		public string title { get; }
		public string text { get; }

		public HandsfreeError(bool popup, string title, string text)
		{
			this.popup = popup;
			this.title = title;
			this.text = text;
		}
	}
}
