// Stands in for Android.Runtime.GeneratedEnumAttribute: marks a parameter bound to a Java int as an enum.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}
