/*
 * Looks up a resource string by key in the assembly's AppResources resources, using the culture
 * reported by the platform's ILocalize service, and returns the key itself when no translation
 * exists.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace ElnoRex.Common.Helpers.Localization
{
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		readonly CultureInfo ci;
		const string ResourceId = "ElnoRex.Common.Resx.AppResources";

		public TranslateExtension()
		{
			// The culture is read once per instance, so an ILocalize implementation must be
			// registered before any XAML using this extension is parsed.
			ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
		}

		public string Text { get; set; }

		public object ProvideValue(System.IServiceProvider serviceProvider)
		{
			if (Text == null)
				return string.Empty;

			ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

			string translation = resmgr.GetString(Text, ci);

			if (translation == null)
			{
				translation = Text; // falls back to the key, which is then shown to the user
			}
			return translation;
		}
	}
}
