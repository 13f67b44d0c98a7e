using UnityEngine;
using System.Globalization;

namespace com.draritec.lib {
	/// <summary>
	/// Toolbox / library for coloursets. Constructors for Unity's Color struct and some Colour operations
	/// </summary>
	public class Colours {
		
		/// <summary>
		/// Changes the colour of all 3D renderers this gameobject holds
		/// </summary>
		public static void change (GameObject item, Color colour) {
			// The search includes the item itself; reading .material gives each renderer its own
			// material instance rather than changing the shared one.
			Component[] tempComponents = item.GetComponentsInChildren(typeof(Renderer));
			Renderer thisComponent;
			foreach (Component comp in tempComponents) {
				thisComponent = (Renderer)comp;
				thisComponent.material.color = colour;
			}
		}
		
		/// <summary>
		/// Makes colours from a hex representation e.g. "#EBD7AB", "0xC5AD8E"
		/// </summary>
		public static Color fromHex (string hex) {
			// Prefixes are only stripped from strings longer than six characters, e.g. "0xC5AD8E"
			// loses two and "#EBD7AB" loses one.
			if (hex.Length > 6) {

				if (hex.Substring(0,2) == "0x")
					hex = hex.Substring(2);

				if (hex.Substring(0,1) == "#")
					hex = hex.Substring(1);

			}
			// Any other length, such as "#FFF", returns red instead of throwing.
			if (hex.Length != 6)
				return Color.red;
			
			string r = hex.Substring(0,2);
			string g = hex.Substring(2,2);
			string b = hex.Substring(4,2);
			
			// int.Parse throws a FormatException on characters that are not hex digits.
			int red = int.Parse(r, NumberStyles.HexNumber);
			int green = int.Parse(g, NumberStyles.HexNumber);
			int blue = int.Parse(b, NumberStyles.HexNumber);
			
			return fromRGB(red, green, blue);
		}
		
		/// <summary>
		/// Makes a colour from normal 0-255 RGB representation
		/// </summary>
		public static Color fromRGB (int r, int g, int b) {
			// Dividing by 255f keeps float maths, e.g. 128 gives about 0.502, where integer
			// division would give 0.
			return new Color(r/255f, g/255f, b/255f);
		}
		
		/// <summary>
		/// Makes a colour from normal 0-255 RGBA representation
		/// </summary>
		public static Color fromRGBA (int r, int g, int b, int a) {
			return new Color(r/255f, g/255f, b/255f, a/255f);
		}
		
		
		/// <summary>
		/// Makes a colour with random values for everything but the Alpha
		/// </summary>
		public static Color RandomNoAlpha () {
			// The three-value Color constructor leaves alpha at 1, so only the channels are
			// random.
			return RandomNoAlpha(0, 1);
		}
		
		/// <summary>
		/// Makes a colour with random values for everything but the Alpha
		/// </summary>
		public static Color RandomNoAlpha (float min, float max) {
			return new Color(
				Maths.RandomFloat(min, max),
				Maths.RandomFloat(min, max),
				Maths.RandomFloat(min, max)
			);
		}
		
		/// <summary>
		/// Makes a colour with random values for the Alpha included
		/// </summary>
		public static Color RandomWithAlpha () {
			return RandomWithAlpha(0, 1);
		}
		
		/// <summary>
		/// Makes a colour with random values for the Alpha included
		/// </summary>
		public static Color RandomWithAlpha (float min, float max) {
			return new Color(
				Maths.RandomFloat(min, max),
				Maths.RandomFloat(min, max),
				Maths.RandomFloat(min, max), 
				Maths.RandomFloat(min, max)
			);
		}

	}
}
