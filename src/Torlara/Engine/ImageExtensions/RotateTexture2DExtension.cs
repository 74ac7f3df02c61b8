namespace Torlara.Engine.ImageExtensions
{
	using UnityEngine;

	internal static class RotateTexture2DExtension
	{
		/// <summary>
		/// Rotates by forward-mapping each source pixel and then filling the gaps. The texture is
		/// resized to the rotated bounds.
		/// </summary>
		internal static void Rotate(this Texture2D tex, float rotationInDegrees)
		{
			var originalPixels = tex.GetPixels32();
			Color32[] rotatedPixels;
			
			//this vector has the width and height for the new rotated image
			var dimsAfterRotation = DimsAfterRotation(tex.height, tex.width, rotationInDegrees);
			var newDimsX = (int)(dimsAfterRotation.x + 0.5f);
			var newDimsY = (int)(dimsAfterRotation.y + 0.5f);
			int currentWidth = tex.width;
			int currentHeight = tex.height;
			
			rotatedPixels = new Color32[newDimsX * newDimsY];
			for( int y = 0; y < currentHeight; y++ )	//per row
			{
				for( int x = 0; x < currentWidth; x++ )	//per column in that row
				{
					//this traverses the image from bottom left corner to top right
					int ox = x;
					// Rows are counted from the other edge here and flipped back after rotation.
					int oy = currentHeight - y;
					
					//this part of the code determines the rotated x and y co-ordinates for the new individual pixels
					float cox = ox - (currentWidth / 2);
					float coy = oy - (currentHeight / 2);
					float distance = Mathf.Sqrt(cox * cox + coy * coy);
					float originalAngle = Mathf.Atan2(coy, cox) + Commons.RadiansFromDegrees(rotationInDegrees);
					cox = distance * Mathf.Cos(originalAngle);
					coy = distance * Mathf.Sin(originalAngle);
					//"cox" and "coy" are signified as such because I am reusing the variables,
					//since "cox" and "coy" are not useful anymore. But they are actually "rotated x" and "rotated y"
					
					cox = cox + (newDimsX / 2);
					coy = coy + ( newDimsY / 2);

					//flip vertically
					coy = newDimsY - coy;
					
					// Rounding to the nearest pixel leaves some destinations unwritten and lets
					// others be written twice.
					int nx = (int)(cox + 0.5f);	// these are the final rotated integer co-ordinates
					int ny = (int)(coy + 0.5f);
					
					// Targets outside the new array are dropped.
					try
					{
						rotatedPixels[ny * newDimsX + nx] = originalPixels[y * currentWidth + x];	//sets the respective rotated co-ordinates to original pixels , copies the color
					}
					catch{}
					
				}
			}

			//this fills in the anomalies : black broken pixels.
			for (int y = 1; y < newDimsY - 1; y++)
			{
				for (int x = 1; x < newDimsX - 1; x++)
				{
					if(IsColor32Black(rotatedPixels[y * newDimsX + x]) && !IsColor32Black(rotatedPixels[y * newDimsX + x + 1]))
						rotatedPixels[y * newDimsX + x] = rotatedPixels[y * newDimsX + x - 1];		
				}
			}
			
			
			// Resize discards the old content, so SetPixels32 supplies all of it.
			tex.Resize(newDimsX, newDimsY);
			tex.SetPixels32(rotatedPixels);
			tex.Apply();
		}
		
		private static Vector2 DimsAfterRotation(int height, int width, float rotationInDegrees)
		{
			// Folds the angle, so 150, -30 and 210 degrees are all treated as 30.
			rotationInDegrees = ((rotationInDegrees % 180) + 180) % 180;
			float appliedAngle = Mathf.Min(rotationInDegrees, 180 - rotationInDegrees);
			float rotationInRadians = Commons.RadiansFromDegrees(appliedAngle);
			
			// Half the diagonal. For width 100 and height 50 at 90 degrees, this is about 55.9,
			// and the result is x 50 and y 100.
			float halfDiagonal = Mathf.Sqrt(height * height + width * width)/2; 
			float diagonalAngle = Mathf.Atan2(height, width);
			
			float y2 = Mathf.Abs(2 * (halfDiagonal * Mathf.Sin(diagonalAngle + rotationInRadians)));
			float x2 = Mathf.Abs(2 * (halfDiagonal * Mathf.Cos(diagonalAngle - rotationInRadians)));
			return new Vector2(x2, y2);
		}

		private static bool IsColor32Black(Color32 pixel)
		{
			// Only a pixel with all four channels at zero counts as black.
			return (pixel.a + pixel.r + pixel.g + pixel.b == 0);
		}
		
	}
}
