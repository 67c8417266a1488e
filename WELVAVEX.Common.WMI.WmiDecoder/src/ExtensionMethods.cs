using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;

namespace WELVAVEX.Common.WMI.WmiDecoder
{
	public static class ExtensionMethods
	{
		/// <summary>
		/// Only forwards to Decoder.DecodeRegResultItemValue and adds no checks of its own.
		/// </summary>
		public static void DecodeRegResultItemValue(this RegResultItem regResultItem, RegDecode decodeMethod)
		{
			Decoder.DecodeRegResultItemValue(regResultItem, decodeMethod);
		}
	}
}
