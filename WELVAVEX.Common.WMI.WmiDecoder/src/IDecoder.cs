using WELVAVEX.Common.WMI.Common;

namespace WELVAVEX.Common.WMI.WmiDecoder
{
	/// <summary>
	/// Both members return void, so any decoded result reaches callers only through the passed
	/// object or side effects.
	/// </summary>
	public interface IDecoder
	{
		void DecodeFile(WmiFile wmiFile);

		void DecodeFiles(WmiFiles wmiFiles);
	}
}
