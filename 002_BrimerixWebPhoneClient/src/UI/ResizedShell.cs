/*
 * Declares a delegate type for parameterless methods that return nothing.
 */
namespace Brimerix.WebPhoneClient.UI
{
	/// <summary>
	/// Any method or lambda with no parameters and no return value fits.
	/// </summary>
	public delegate void VoidDelegate();
}
