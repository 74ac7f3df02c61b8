namespace Torlara.Engine.ImageExtensions
{
	using UnityEngine;
	
	/// <summary>
	/// Blends one texture onto another in place. The static buffers are overwritten on every call.
	/// </summary>
	internal class OverlayTexture2DExtension
	{
		private static Color32[] baseColors;
		private static Color32[] overlayColors;
		private static Color32[] newColors;

		internal static void Process(Texture2D baseTexture, Texture2D overlayTexture, Vector2 overlayPosition)
		{
			Process(baseTexture, overlayTexture, overlayPosition, 1);
		}

		// opacity should be between 0 and 1 : 0 signifies full transparency, 1 signifies full opacity.
		internal static void Process(Texture2D baseTexture, Texture2D overlayTexture, Vector2 overlayPosition, float opacity)
		{
			// Keeps opacity within 0.001 and 0.999, so 1 gives proportionalOpacity 254. An input of
			// 0.5 gives proportionalOpacity 127.
			opacity = Mathf.Clamp(opacity, 0.001f, 0.999f);	//stay away from extreme 0 and extreme 1, as it causes Color32 clamping / derailing problems.
			byte proportionalOpacity = (byte)(255.0f * opacity);
			
			int width = baseTexture.width;
			int height = baseTexture.height;
			baseColors = baseTexture.GetPixels32();
			overlayColors = overlayTexture.GetPixels32();
			newColors = new Color32[height * width];
			// newColors refers to the same array as baseColors, so blended pixels are written back
			// in place.
			newColors = baseColors;
			
			int overlayWidth = overlayTexture.width;
			int overlayHeight = overlayTexture.height;
			// overlayPosition is a fraction of the base size and marks the overlay centre. For
			// example, width 200 at x 0.5 gives 100, and an overlay 50 wide then starts at x 75.
			int centreIndexX = (int)((overlayPosition.x * width) + 0.5f);
			int centreIndexY = (int)((overlayPosition.y * height) + 0.5f);
			int topLeftIndexX = centreIndexX - (overlayWidth / 2);
			int topLeftIndexY = centreIndexY - (overlayHeight / 2);
			int x, y;

			for (int i = 0; i < overlayHeight; i++)
			{
				for(int j = 0; j < overlayWidth; j++)
				{
					x = topLeftIndexX + j;
					y = topLeftIndexY + i;
					// Columns outside the base are clipped; rows outside it throw and are skipped.
					if (x < 0 || x >= width) continue;
					try
					{
						newColors[baseTexture.IndexFromCoOrds(x, y)] = InterpolateColors(baseColors[(y * width) + x], overlayColors[(i * overlayWidth) + j], (byte)(overlayColors[(i * overlayWidth) + j].a * proportionalOpacity / 255));
					}
					catch{}
				}
			}
			
			
			baseTexture.SetPixels32(newColors);
			// Apply uploads the changed pixels to the GPU.
			baseTexture.Apply();
		}

		// up-cast for ease of operation. when done, cast down again to byte
		private static Color32 InterpolateColors(Color32 c1, Color32 c2, byte perc)
		{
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
