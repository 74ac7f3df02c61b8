/*
 * Returns a new array of three Android permission names on each call, so a caller can change its
 * copy without affecting others.
 */
namespace Torlara.Glossary
{
	internal class PermissionGlossary
	{
		internal static string[] GetRequiredPermissions()
		{
			return new string[]
			{
				"android.permission.INTERNET",
				"android.permission.ACCESS_NETWORK_STATE",
				"android.permission.ACCESS_WIFI_STATE"
			};
		}
	}
}
