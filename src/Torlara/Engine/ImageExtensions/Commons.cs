/*
 * Converts between degrees and radians with a fixed approximation of pi, and blends two colours
 * channel by channel.
 */
namespace Torlara.Engine.ImageExtensions
{
	using UnityEngine;

	internal class Commons
	{
		/// <summary>
		/// Because this is 3.14159, RadiansFromDegrees(180) returns 3.14159 and
		/// DegreesFromRadians(3.14159) returns 180, so the two methods round-trip with each other
		/// but differ slightly from Mathf.PI.
		/// </summary>
		private static readonly float PI = 3.14159f;

		internal static float RadiansFromDegrees(float degrees)
		{
			return PI * degrees / 180.0f;
		}

		internal static float DegreesFromRadians(float radians)
		{
			return 180.0f * radians / PI;
		}

		// up-cast for ease of operation. when done, cast down again to byte
		private static Color32 InterpolateColors(Color32 c1, Color32 c2, byte perc)
		{
			// perc 0 gives c1 and perc 255 gives c2; for example, with c1.r 100, c2.r 200 and perc
			// 51, red is 100 + 100 * 51 / 255 = 120.
			var diff = new Vector4(
				c2.r - c1.r,
				c2.g - c1.g,
				c2.b - c1.b,
				c2.a - c1.a);

			return new Color32(
				(byte)(c1.r + diff.x * perc / 255.0f),
				(byte)(c1.g + diff.y * perc / 255.0f),
				(byte)(c1.b + diff.z * perc / 255.0f),
				(byte)(c1.a + diff.w * perc / 255.0f)
			);
		}

	}
}
