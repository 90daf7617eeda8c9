/*
 * Holds the invariant culture in one internal static field.
 */
using System.Globalization;

namespace RestSharp.Contrib
{
	internal class Helpers
	{
		public static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;
	}
}
