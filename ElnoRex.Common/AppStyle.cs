/*
 * Holds the app's shared look as static read-only values: image file names, sizes, padding, font
 * size names and colors. Six brand colors and four fixed shades are defined first, and most role
 * fields such as link, bar, button and label colors alias them, so changing a brand color changes
 * every role assigned from it. Static initializers run top to bottom, so an alias must stay below
 * the brand field it copies; placed above it, the alias would read that field's default value.
 */
using Xamarin.Forms;


namespace ElnoRex.Common
{
	// Naming convention:
	//
	// - Brand* (e.g. `BrandColor1`): Directly inspired by the design spec.

	public static class AppStyle
	{
		// Base
		public static readonly string DefaultBannerSource = "banner.jpg";

		// Base - Splash
		public static readonly string SplashLogoSource = "splash_logo.png";

		// Header
		public static readonly int BannerHeight = 100;
		/// <summary>
		/// Uses the integer overload, where each channel runs from 0 to 255, so alpha 128 is about
		/// half opacity; ActivityIndicatorBackgroundColor further down uses the double overload,
		/// where 0.7 means 70 percent.
		/// </summary>
		public static readonly Color BannerOverlayColor = Color.FromRgba(0, 0, 0, 128);

		// Brand
		public static readonly Color BrandColor1 = Color.FromHex("FCD271");
		public static readonly Color BrandColor2 = Color.FromHex("F35E00");
		public static readonly Color BrandColor3 = Color.FromHex("1e89e6");
		public static readonly Color BrandColor4 = Color.FromHex("102E37");
		public static readonly Color BrandColor5 = Color.FromHex("FFFFFF");
		public static readonly Color BrandColor6 = Color.FromHex("F5FAED");

		// Brand - Shade
		public static readonly Color BrandColor3Lightened20 = Color.FromHex("51BCFF");
		/// <summary>
		/// These shades are literals, not computed from the base colors, so editing BrandColor3,
		/// BrandColor4 or BrandColor6 leaves them unchanged.
		/// </summary>
		public static readonly Color BrandColor4Lightened10 = Color.FromHex("2A4851");
		public static readonly Color BrandColor6Darkened10 = Color.FromHex("DCE1D4");
		public static readonly Color BrandColor6Darkened20 = Color.FromHex("C2C7BA");

		// App
		public static readonly Color LinkColor = BrandColor3;

		// User/Navigation Bar
		public static readonly Color BarBackgroundColor = BrandColor2;
		public static readonly Color BarTextColor = BrandColor5;

		// Form
		public static readonly Color FormBackgroundColor = Color.White;
		/// <summary>
		/// Same 12-unit inset on the left, top, right and bottom.
		/// </summary>
		public static readonly Thickness FormPadding = new Thickness(12, 12, 12, 12);
		public static readonly int FormSpacing = 6;

		// Drawer
		public static readonly string DrawerIconSource = "ic_navigation_drawer.png";
		public static readonly Color DrawerBackgroundColor = BrandColor4;
		public static readonly Color DrawerTitleLabelTextColor = BrandColor5;
		/// <summary>
		/// Holds the enum member name, here "Medium", not a point size, so whatever reads it must
		/// map the name back to a size.
		/// </summary>
		public static readonly string DrawerTitleLabelFontSize = NamedSize.Medium.ToString();
		public static readonly Color DrawerSeparatorColor = BrandColor4Lightened10;

		// Button
		public static readonly Color ButtonBackgroundColor = BrandColor6;
		public static readonly Color ButtonTextColor = BrandColor4Lightened10;
		public static readonly Color ButtonDisabledTextColor = BrandColor5;

		// Primary Button (Shade of Button Blue)
		public static readonly Color PrimaryButtonBackgroundColor = BrandColor3;
		public static readonly Color PrimaryButtonTextColor = BrandColor5;
		/// <summary>
		/// Disabled text takes the lightened shade of the same blue as the background, so it stands
		/// out less than the white enabled text.
		/// </summary>
		public static readonly Color PrimaryButtonDisabledTextColor = BrandColor3Lightened20;
		public static readonly int PrimaryButtonSmallHeight = 44;

		// Terms Of Use Button
		public static readonly Color TermsOfUseButtonBackgroundColor = Color.White;
		public static readonly Color TermsOfUseButtonTextColor = BrandColor4Lightened10;
		public static readonly int TermsOfUseButtonHeight = 44;
		public static readonly string TermsOfUseButtonFontSize = NamedSize.Micro.ToString();

		// Entry
		public static readonly Color EntryTextColor = BrandColor4;
		public static readonly int EntryHeight = 44;

		// Label
		public static readonly Color LabelTextColor = BrandColor4Lightened10;
		public static readonly string LabelFontSize = NamedSize.Small.ToString();
		public static readonly Color TitleLabelTextColor = BrandColor4Lightened10;
		public static readonly string TitleLabelFontSize = NamedSize.Medium.ToString();

		// Detail
		public static readonly Color ActivityIndicatorBackgroundColor = Color.FromRgba(0, 0, 0, 0.7);
		/// <summary>
		/// Same BrandColor3 blue as links and primary buttons.
		/// </summary>
		public static readonly Color ActivityIndicatorColor = BrandColor3;

		// Detail - Date
		public static readonly string DateInfoIconSource = "ic_event_black_18dp.png";

		// Detail - Time
		public static readonly string TimeInfoIconSource = "ic_access_time_black_18dp.png";

		// Detail - Stage
		public static readonly string StageInfoIconSource = "ic_mic_black_18dp.png";

		// Detail - Venue
		public static readonly string VenueInfoIconSource = "ic_location_on_black_18dp.png";

		// Detail - Banner
		public static readonly string BannerInfoIconSource = "ic_info_white_24dp.png";

		// Detail - Leave
		public static readonly string EventLeaveIconSource = Device.OnPlatform(
			iOS: "ic_exit_to_app_white_24dp",
			Android: "ic_exit_to_app_white_24dp_state",
			WinPhone: "ic_exit_to_app_white_24dp");
	}
}
