namespace WELVAVEX.Common.WMI.WmiDecoder
{
	/// <summary>
	/// Plain data holder with no validation: every string property starts as null and FileSize
	/// starts at zero until assigned.
	/// </summary>
	public class AutodeskBinaryCheckItem
	{
		public string ParentFileName { get; set; }

		public string DeviceName { get; set; }

		public string Category { get; set; }

		public string Folder { get; set; }

		public string FileName { get; set; }

		public long FileSize { get; set; }

		public string FilePublisher { get; set; }

		public string FileProduct { get; set; }

		public string FileVersion { get; set; }

		public string SignatureStatus { get; set; }

		public string FileHash { get; set; }

		public string CertificateSubject { get; set; }

		public string CertificateThumbprint { get; set; }

		public string FileContents { get; set; }
	}
}
