namespace Rallania.Cloud.Net
{
	/// <summary>
	/// Link relations read from the Link header; the rel value is the name in lower case.
	/// </summary>
	public enum LinkRelationType
	{
		Next,
	}
}
