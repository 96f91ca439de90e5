using System.Globalization;
using ElnoRex.Common.Helpers.Localization;

[assembly: Xamarin.Forms.Dependency(typeof(ElnoRex.Droid.Helpers.Localize))]

namespace ElnoRex.Droid.Helpers
{
	/// <summary>
	/// The language the phone is set to: the UI culture the process runs with.
	/// </summary>
	public class Localize : ILocalize
	{
		public CultureInfo GetCurrentCultureInfo()
		{
			return CultureInfo.CurrentUICulture;
		}
	}
}
