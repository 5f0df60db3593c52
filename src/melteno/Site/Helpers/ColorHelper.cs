using System;
using System.Drawing;

namespace Melteno.Site.Helpers {
	public class ColorHelper {
		/// <summary>
		/// Converts a color value to a .NET color.  Supports the following formats:
		/// #redgreenblue
		/// #rgb
		/// rgb(r, g, b)
		/// red|green|blue
		/// Parameters: 
		///       color (string): The color to convert.  
		/// Returns: 
		///       a Color
		/// </summary>
		public static Color HexToColor(string color) {
			// Input matching none of the formats, or a hex value whose length after removing '#'
			// is neither 3 nor 6, leaves all three components at zero and yields black.
			int red = 0;
			int green = 0;
			int blue = 0;
			if (color.StartsWith("#")) {
				// regular hex color
				// replace the leading character if present
				if (color.IndexOf('#') != -1)
					color = color.Replace("#", "");

				if (color.Length == 6) {
					red = int.Parse(color.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
					green = int.Parse(color.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
					blue = int.Parse(color.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
				} else if (color.Length == 3) {
					// The short form doubles each digit, so "#1a2" gives 0x11, 0xaa, 0x22, which
					// is red 17, green 170, blue 34.
					red = int.Parse(color[0] + Convert.ToString(color[0]), System.Globalization.NumberStyles.AllowHexSpecifier);
					green = int.Parse(color[1] + Convert.ToString(color[1]), System.Globalization.NumberStyles.AllowHexSpecifier);
					blue = int.Parse(color[2] + Convert.ToString(color[2]), System.Globalization.NumberStyles.AllowHexSpecifier);
				}
			} else if (color.StartsWith("rgb")) {
				// rgb values
				string[] colors = color.Replace("rgb", "").Replace("(", "").Replace(")", "").Split(",".ToCharArray());
				red = int.Parse(colors[0]);
				green = int.Parse(colors[1]);
				blue = int.Parse(colors[2]);
			} else if(color.Contains("|")) {
				// pipe separated decimal values
				string[] colors = color.Split("|".ToCharArray());

				red = Int32.Parse(colors[0]);
				green = Int32.Parse(colors[1]);
				blue = Int32.Parse(colors[2]);
			}
			// FromArgb throws if any component is outside 0-255.
			return Color.FromArgb(red, green, blue);
		}
	}
}
