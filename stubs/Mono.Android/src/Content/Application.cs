// Stands in for Android.App.Application: the process-wide application object and its context.
using Android.Content;

namespace Android.App
{
	public class Application : Context
	{
		static Application _context;

		/// <summary>
		/// The application context, made on first use (see Context.cs).
		/// </summary>
		public static Context Context => _context ?? (_context = new Application());
	}
}
