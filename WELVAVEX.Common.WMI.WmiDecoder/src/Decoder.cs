using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;

namespace WELVAVEX.Common.WMI.WmiDecoder
{
	/// <summary>
	/// Decodes the contents of collected files into DecodedContents, and special registry values.
	/// Decoded: FlexLM licence files (FlexLMLicense, AutodeskLICPATH, AutodeskAdskFlexLicFile) and the
	/// JSON listing of the Autodesk Licensing Installer Helper (AutodeskInstallerHelper).
	/// Every other kind keeps its contents as collected, undecoded: text kinds (None/Text/Unknown, logs),
	/// and kinds whose format is not publicly documented (e.g. AutodeskLGS, AutodeskPIT).
	/// </summary>
	public class Decoder : IDecoder
	{
		#region Constants

		private const string FLEXLM_LICENSE = "FlexLMLicense";
		private const string AUTODESK_INSTALLER_HELPER = "AutodeskInstallerHelper";

		#endregion

		#region IDecoder

		public void DecodeFiles(WmiFiles wmiFiles)
		{
			if (wmiFiles == null || wmiFiles.Files == null)
			{
				return;
			}

			foreach (var wmiFile in wmiFiles.Files)
			{
				DecodeFile(wmiFile);
			}
		}

		public void DecodeFile(WmiFile wmiFile)
		{
			if (wmiFile == null)
			{
				return;
			}

			var contents = GetText(wmiFile.FileContents);
			if (!string.IsNullOrEmpty(contents))
			{
				switch (wmiFile.Decode)
				{
					case FileDecode.FlexLMLicense:
						wmiFile.DecodedContents.AddRange(DecodeFlexLmLicense(contents, FLEXLM_LICENSE));
						break;

					case FileDecode.AutodeskLICPATH:
					case FileDecode.AutodeskAdskFlexLicFile:
						wmiFile.DecodedContents.AddRange(DecodeFlexLmLicense(contents, wmiFile.Decode.ToString()));
						break;

					case FileDecode.AutodeskInstallerHelper:
						wmiFile.DecodedContents.AddRange(DecodeAutodeskInstallerHelper(contents));
						break;

					default:
						// text kinds stay as collected; kinds without a public format description are not decoded
						break;
				}
			}

			if (wmiFile.ClearContentsAfterDecoding)
			{
				wmiFile.FileContents = null;
			}
		}

		#endregion

		#region Registry Values

		/// <summary>
		/// Decode a registry value read for a RegProperty with a RegDecode method.
		/// AutodeskNetworkType: a FlexNet licence search path (e.g. ADSKFLEX_LICENSE_FILE) becomes the Autodesk licence server model.
		/// AutodeskLicenseMode, FlexLmBorrowValue and FlexLmBorrowName have no public format description: the value is kept as read.
		/// </summary>
		public static void DecodeRegResultItemValue(RegResultItem regResultItem, RegDecode decodeMethod)
		{
			if (regResultItem == null)
			{
				return;
			}

			switch (decodeMethod)
			{
				case RegDecode.AutodeskNetworkType:
					var serverModel = GetLicenseServerModel(regResultItem.Value as string);
					if (serverModel != null)
					{
						regResultItem.Value = serverModel;
					}
					break;

				default:
					// None, and the kinds without a public format description, keep the value as read
					break;
			}
		}

		/// <summary>
		/// Licence server model of a licence search path: entries are separated by ';' (distributed servers),
		/// a redundant triad is one entry of three comma separated port@host
		/// </summary>
		private static string GetLicenseServerModel(string licenseSearchPath)
		{
			if (string.IsNullOrWhiteSpace(licenseSearchPath))
			{
				return null;
			}

			var entries = licenseSearchPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => x.Trim())
				.Where(x => x.Length > 0)
				.ToList();
			if (!entries.Any() || !entries.All(x => x.Contains("@")))
			{
				return null;
			}

			if (entries.Count > 1)
			{
				return "Distributed License Server";
			}

			return entries[0].Split(',').Length == 3
				? "Redundant License Server"
				: "Single License Server";
		}

		#endregion

		#region FlexLM Licence Files

		/// <summary>
		/// Decode a FlexLM licence file: SERVER, VENDOR (DAEMON), FEATURE and INCREMENT lines,
		/// '#' comments and '\' line continuations
		/// </summary>
		private static List<DecodedContents> DecodeFlexLmLicense(string contents, string decodedContentType)
		{
			var result = new List<DecodedContents>();
			if (string.IsNullOrEmpty(contents))
			{
				return result;
			}

			foreach (var line in GetFlexLmLines(contents))
			{
				var tokens = SplitFlexLmLine(line);
				if (!tokens.Any())
				{
					continue;
				}

				switch (tokens[0].ToUpperInvariant())
				{
					case "SERVER":
						// SERVER host hostid [port] [keyword=value ...]
						if (tokens.Count < 3)
						{
							break;
						}
						var port = tokens.Count > 3 && !tokens[3].Contains("=") ? tokens[3] : GetKeywordValue(tokens, "PORT");
						AddDecodedContents(result, decodedContentType, "LicenseServer",
							string.IsNullOrEmpty(port) ? tokens[1] : port + "@" + tokens[1]);
						AddDecodedContents(result, decodedContentType,
							tokens[2].StartsWith("FLEXID=", StringComparison.InvariantCultureIgnoreCase) ? "HardwareKeyID" : "ServerHostID",
							tokens[2]);
						break;

					case "VENDOR":
					case "DAEMON":
						// VENDOR vendor [vendor_daemon_path] [[OPTIONS=]options_file_path] [[PORT=]port]
						if (tokens.Count < 2)
						{
							break;
						}
						AddDecodedContents(result, decodedContentType, "VendorDaemon", tokens[1]);
						break;

					case "FEATURE":
					case "INCREMENT":
						// {FEATURE|INCREMENT} feature vendor feat_version exp_date num_lic [keyword=value ...]
						if (tokens.Count < 6)
						{
							break;
						}
						var serial = GetKeywordValue(tokens, "SN");
						if (!result.Exists(x => x.Description == "Feature" && x.Product == tokens[1] && x.Version == tokens[3]))
						{
							result.Add(new DecodedContents
							{
								DecodedContentType = decodedContentType,
								Description = "Feature",
								Product = tokens[1],
								Version = tokens[3],
								Type = tokens[0].ToUpperInvariant(),
								Serial = serial
							});
						}
						// the vendor field names the vendor daemon, also when the file has no VENDOR line (uncounted licences)
						AddDecodedContents(result, decodedContentType, "VendorDaemon", tokens[2]);
						AddDecodedContents(result, decodedContentType, "LicenseExpiry", tokens[4]);
						if (!string.IsNullOrEmpty(serial))
						{
							AddDecodedContents(result, decodedContentType, "SerialNumber", serial);
						}
						var hostId = GetKeywordValue(tokens, "HOSTID");
						if (!string.IsNullOrEmpty(hostId) && !hostId.Equals("ANY", StringComparison.InvariantCultureIgnoreCase))
						{
							AddDecodedContents(result, decodedContentType, "NodeLockedHostID", hostId);
						}
						break;
				}
			}

			return result;
		}

		private static void AddDecodedContents(List<DecodedContents> result, string decodedContentType, string description, string product)
		{
			if (result.Exists(x => x.Description == description && x.Product == product))
			{
				return;
			}

			result.Add(new DecodedContents
			{
				DecodedContentType = decodedContentType,
				Description = description,
				Product = product
			});
		}

		/// <summary>
		/// Lines of a licence file with continuations joined and comments removed
		/// </summary>
		private static List<string> GetFlexLmLines(string contents)
		{
			var lines = new List<string>();
			var current = new StringBuilder();

			foreach (var rawLine in contents.Split('\n'))
			{
				var line = rawLine.TrimEnd('\r', ' ', '\t');
				if (current.Length == 0 && line.TrimStart().StartsWith("#"))
				{
					continue;
				}

				if (line.EndsWith("\\"))
				{
					current.Append(line, 0, line.Length - 1).Append(' ');
					continue;
				}

				current.Append(line);
				if (current.ToString().Trim().Length > 0)
				{
					lines.Add(current.ToString().Trim());
				}
				current.Clear();
			}

			if (current.ToString().Trim().Length > 0)
			{
				lines.Add(current.ToString().Trim());
			}

			return lines;
		}

		/// <summary>
		/// Split a licence line on white space, keeping quoted text (without its quotes) in one token
		/// </summary>
		private static List<string> SplitFlexLmLine(string line)
		{
			var tokens = new List<string>();
			var token = new StringBuilder();
			var inQuotes = false;

			foreach (var c in line)
			{
				if (c == '"')
				{
					inQuotes = !inQuotes;
					continue;
				}

				if (!inQuotes && char.IsWhiteSpace(c))
				{
					if (token.Length > 0)
					{
						tokens.Add(token.ToString());
						token.Clear();
					}
					continue;
				}

				token.Append(c);
			}

			if (token.Length > 0)
			{
				tokens.Add(token.ToString());
			}

			return tokens;
		}

		private static string GetKeywordValue(List<string> tokens, string keyword)
		{
			var prefix = keyword + "=";
			var token = tokens.FirstOrDefault(x => x.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase));
			return token?.Substring(prefix.Length);
		}

		#endregion

		#region Autodesk Installer Helper

		/// <summary>
		/// Decode the JSON list of products written by the Autodesk Licensing Installer Helper (AdskLicensingInstHelper list)
		/// </summary>
		private static List<DecodedContents> DecodeAutodeskInstallerHelper(string contents)
		{
			var result = new List<DecodedContents>();
			if (string.IsNullOrEmpty(contents))
			{
				return result;
			}

			var start = contents.IndexOfAny(new[] { '[', '{' });
			if (start < 0)
			{
				return result;
			}

			List<AdskLicence> licences;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(contents.Substring(start))))
				{
					var serializer = new JsonSerializer();
					licences = contents[start] == '['
						? serializer.Deserialize<List<AdskLicence>>(reader)
						: new List<AdskLicence> { serializer.Deserialize<AdskLicence>(reader) };
				}
			}
			catch (JsonException)
			{
				return result;
			}

			foreach (var licence in licences.Where(x => x != null))
			{
				var productKey = string.IsNullOrEmpty(licence.SelProdKey) ? licence.DefProdKey : licence.SelProdKey;
				if (string.IsNullOrEmpty(productKey))
				{
					continue;
				}

				result.Add(new DecodedContents
				{
					DecodedContentType = AUTODESK_INSTALLER_HELPER,
					Description = licence.FeatureId ?? string.Empty,
					Product = FirstNotEmpty(licence.SelProdCode, licence.DefProdCode, licence.FeatureId),
					Version = FirstNotEmpty(licence.SelProdVer, licence.DefProdVer),
					ProductCode = productKey,
					Serial = FirstNotEmpty(RealSerial(licence.SerialNumberSa), RealSerial(licence.SerialNumberNw)),
					Type = licence.LicMethod > 0 ? licence.LicMethod.ToString() : null
				});
			}

			return result;
		}

		/// <summary>
		/// The serial number, or null when empty or all zeros (000-00000000)
		/// </summary>
		private static string RealSerial(string serial)
		{
			return string.IsNullOrEmpty(serial) || !serial.Any(c => char.IsLetterOrDigit(c) && c != '0')
				? null
				: serial;
		}

		private static string FirstNotEmpty(params string[] values)
		{
			return values.FirstOrDefault(x => !string.IsNullOrEmpty(x));
		}

		#endregion

		#region File Contents

		/// <summary>
		/// Text of collected file contents: a string, or bytes read with their byte order mark (UTF-8 without one)
		/// </summary>
		private static string GetText(object fileContents)
		{
			switch (fileContents)
			{
				case null:
					return null;
				case string text:
					return text;
				case byte[] bytes:
					using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
					{
						return reader.ReadToEnd();
					}
				default:
					return fileContents.ToString();
			}
		}

		#endregion
	}
}
