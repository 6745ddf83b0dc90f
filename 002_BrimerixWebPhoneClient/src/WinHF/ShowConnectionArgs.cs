namespace WinHF
{
	/// <summary>
	/// Immutable pair: whether to show the connection state, and whether a retry is offered.
	/// </summary>
	public class ShowConnectionArgs
	{
		public bool Show { get; }
		public bool AllowRetry { get; }

		public ShowConnectionArgs(bool show, bool allowRetry)
		{
			this.Show = show;
			this.AllowRetry = allowRetry;
		}
	}
}
