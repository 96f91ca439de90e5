using System.Globalization;

namespace ElnoRex.Common.Helpers.Localization
{
	/// <summary>
	/// The device's language, as each platform reports it; registered through DependencyService.
	/// </summary>
	public interface ILocalize
	{
		CultureInfo GetCurrentCultureInfo();
	}
}
