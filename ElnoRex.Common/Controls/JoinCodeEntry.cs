using Xamarin.Forms;

namespace ElnoRex.Common.Controls
{
	/// <summary>
	/// The entry for an event's join code on the event page.
	/// </summary>
	public class JoinCodeEntry : Entry
	{
	}
}
