namespace Brimerix.UiCommon
{
    /// <summary>
    /// The application-wide context that screens reach through Application.Current.
    /// </summary>
    public interface IContext
    {
    }
}
