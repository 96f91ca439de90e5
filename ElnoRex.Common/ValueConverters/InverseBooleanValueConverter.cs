using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElnoRex.Common.ValueConverters
{
	/// <summary>
	/// Turns true into false and back, e.g. to show a view while a flag is off.
	/// </summary>
	public class InverseBooleanValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}
	}
}
