// Stands in for Android.Content.FileCreationMode: how a preference file is shared.
namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
	}
}
