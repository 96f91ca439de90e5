/*
 * Maps each region the app knows to the AWS SDK region endpoint; a value without a case throws
 * ArgumentOutOfRangeException.
 */
using Amazon;

namespace Rallania.Cloud.Core
{
	public enum CloudRegion
	{
		USEast1,
	}

	public static class CloudRegionExtensions
	{
		public static RegionEndpoint ToAWSRegion(this CloudRegion region)
		{
			switch (region)
			{
				case CloudRegion.USEast1:
					return RegionEndpoint.USEast1;
				default:
					throw new System.ArgumentOutOfRangeException(nameof(region), region, null);
			}
		}
	}
}
