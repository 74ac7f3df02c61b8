/*
 * Maps between pixel coordinates and the row-major indexes used by GetPixels32 arrays, and copies
 * a texture's pixels into a new texture of the same size.
 */
namespace Torlara.Engine.ImageExtensions
{
	using UnityEngine;

	internal static class PrimitiveTexture2DExtensions
	{
		internal static Texture2D Duplicate(this Texture2D tex)
		{
			var duplicate = new Texture2D(tex.width, tex.height);
			duplicate.SetPixels32(tex.GetPixels32());
			return duplicate;
		}

		internal static int IndexFromCoOrds(this Texture2D tex, int x, int y)
		{
			// With width 4, (x 1, y 2) gives 9, and CoOrdsFromIndex(9) returns y 2, x 1.
			return y * tex.width + x;
		}

		internal static void CoOrdsFromIndex(this Texture2D tex, int index, out int x, out int y)
		{
			y = index / tex.width;
			x = index % tex.width;
		}
	}
}
