/*
 * Builds a standalone SVG document that draws a linear gradient across a 1 by 1 viewBox stretched
 * to fill its container, using CSS-like orientation, colours, offsets and extra stops. GetSVGValue
 * reads the properties, writes defaults into missing offsets on the object itself, and emits the
 * start stop, the middle stops and the end stop in that order.
 */
namespace Quaretix.InShop.LayoutModule {
	public class SvgGradient {
		public string Orientation {get;set;}
		public string StartingColor {get;set;}
		public string EndingColor {get;set;}
		public string StartingOffset {get;set;}
		public string EndingOffset {get;set;}
		public string[] ColorStops {get;set;}
		
		public string GetSVGValue() {
			// Defaults run from bottom (y1=100%) to top (y2=0%) and remain in effect for degree
			// angles and for unmatched keywords.
			string x1="0%",y1="100%",x2="0%",y2="0%";
			string transform=string.Empty;
			if(!string.IsNullOrEmpty(Orientation)) {
				// An angle such as "45deg" becomes gradientTransform="rotate(45 0.5 0.5)", turning
				// the default vector about the viewBox centre.
				if(Orientation.EndsWith("deg")) {
					string value = Orientation.Substring(0,Orientation.Length-3);
					transform = "gradientTransform=\"rotate("+value+" 0.5 0.5)\"";
				}
				else {
					string value = Orientation;
					// The "to " prefix is optional and matched case-sensitively, while the keyword
					// itself is lowercased; "to left bottom" gives x1=100% y1=0% x2=0% y2=100%.
					if(value.StartsWith("to ")) {
						value = value.Substring(3);
					}
					switch( value.ToLower() ) {
						case "bottom": x1="0%"; y1="0%";x2="0%";y2="100%";break;
						case "top": x1="0%"; y1="100%";x2="0%";y2="0%";break;
						case "right": x1="0%"; y1="0%";x2="100%";y2="0%";break;
						case "left": x1="100%"; y1="0%";x2="0%";y2="0%";break;
						case "left bottom": x1="100%"; y1="0%";x2="0%";y2="100%";break;
						case "right bottom": x1="0%"; y1="0%";x2="100%";y2="100%";break;
						case "left top": x1="100%"; y1="100%";x2="0%";y2="0%";break;
						case "right top": x1="0%"; y1="100%";x2="100%";y2="0%";break;
					}
						
				}
			}
			// Missing offsets are written back to the properties, so later reads of StartingOffset
			// and EndingOffset return "0%" and "100%".
			if(string.IsNullOrEmpty(StartingOffset))
				StartingOffset = "0%";
			if(string.IsNullOrEmpty(EndingOffset))
				EndingOffset = "100%";
			string result="<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"100%\" height=\"100%\" viewBox=\"0 0 1 1\" preserveAspectRatio=\"none\">\r\n";
			result +=    "  <linearGradient id=\"g526\" gradientUnits=\"userSpaceOnUse\" spreadMethod=\"pad\" x1=\""+x1+"\" y1=\""+y1+"\" x2=\""+x2+"\" y2=\""+y2+"\" "+transform+">\r\n";
			// StartingColor and EndingColor must be non-null, because replaceTransparent calls
			// Replace on them.
			result +=    "      <stop stop-color=\""+replaceTransparent(StartingColor)+"\" offset=\""+replaceTransparent(StartingOffset)+"\"/>\r\n";
			if(ColorStops!=null) {
				for(int i=0;i<ColorStops.Length;i++) {
					if(!string.IsNullOrEmpty(ColorStops[i])) {
						// Each stop is "colour [offset]" split on spaces: "red 50%" gives red at
						// 50%, and "red" alone gets an empty offset, so a colour containing spaces
						// would be split apart.
						string[] vals = ColorStops[i].Split(new char[] { ' ' },System.StringSplitOptions.RemoveEmptyEntries);
						if(vals.Length > 0) {
							string stopColor = vals[0];
							string stopOffset = string.Empty;
							if(vals.Length>1)
								stopOffset = vals[1];
							result +=    "      <stop stop-color=\""+replaceTransparent(stopColor)+"\" offset=\""+replaceTransparent(stopOffset)+"\"/>\r\n";
						}
					}
				}
			}
			result +=    "      <stop stop-color=\""+replaceTransparent(EndingColor)+"\" offset=\""+EndingOffset+"\"/>\r\n";
			result +=    "  </linearGradient>\r\n";
			result +=    "  <rect x=\"0\" y=\"0\" width=\"1\" height=\"1\" fill=\"url(#g526)\" />\r\n";
			result +=    "</svg>";
			return result;
		}

		/// <summary>
		/// Swaps the keyword transparent for an explicit fully transparent rgba colour.
		/// </summary>
		private object replaceTransparent(string colorValue)
		{
			return colorValue.Replace("transparent", "rgba(0,0,0,0)");
		}
	}
}
