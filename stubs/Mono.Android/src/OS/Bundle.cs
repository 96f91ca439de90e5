// Stands in for Android.OS.Bundle: the saved state handed to OnCreate (none is kept here).
namespace Android.OS
{
	public class Bundle
	{
	}
}
