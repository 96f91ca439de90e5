using Xamarin.Forms;

namespace ElnoRex.Common.Controls
{
	/// <summary>
	/// A link-styled button on the about and details pages.
	/// </summary>
	public class AboutButton : Button
	{
	}
}
