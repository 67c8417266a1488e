using System.Text;

namespace WELVAVEX.Utilities.ScanWin.Exchange_Inventory
{
    public class ExchangeServer
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public int RolesCode { get; set; }
        public string EditionCode { get; set; }

        public ExchangeServer()
        {
        }

        public string GetRoles()
        {
            string lStrRoles;
            // See : https://technet.microsoft.com/en-us/library/bb124678(v=exchg.80).aspx#ServerRoles
            switch (RolesCode)
            {
                case 2:
                    lStrRoles = @"Mailbox Role";
                    break;
                case 4:
                    lStrRoles = @"Client Access Role";
                    break;
                case 16:
                    lStrRoles = @"Unified Messaging Role";
                    break;
                case 32:
                    lStrRoles = @"Hub Transport Role";
                    break;
                case 64:
                    lStrRoles = @"Edge Transport Role";
                    break;
                case 36:
                    lStrRoles = @"Client Access Role,Hub Transport Role";
                    break;
                case 38:
                    lStrRoles = @"Client Access Role,Hub Transport Role,Mailbox Role";
                    break;
                case 20:
                    lStrRoles = @"Client Access Role,Unified Messaging Role";
                    break;
                case 54:
                    lStrRoles = @"Client Access Role,Hub Transport Role,Mailbox Role,Unified Messaging Role";
                    break;
                case 16385:
                    lStrRoles = @"Client Access Role";
                    break;
                case 16439:
                    lStrRoles = @"Client Access Role,Mailbox Role";
                    break;
                case 16423:
                    lStrRoles = @"Mailbox Role";
                    break;
                default:
                    lStrRoles = $"Unknown Role. RoleCode={RolesCode}";
                    break;
            }

            return lStrRoles;
        }

        public string GetEdition()
        {
            if (string.IsNullOrEmpty(EditionCode)) return null;

            var cipherTextBytes = Encoding.Unicode.GetBytes(EditionCode);
            const int KEY = 0x4B;
            const int IV = 0x49;
            for (var i = cipherTextBytes.Length; i > 1; i--)
            {
                cipherTextBytes[i - 1] = (byte)(cipherTextBytes[i - 1] ^ (byte)(cipherTextBytes[i - 2] ^ IV));
            }
            cipherTextBytes[0] = (byte)(cipherTextBytes[0] ^ KEY);
            var lEditionArray = Encoding.Unicode.GetString(cipherTextBytes).Split(';');

            var editionNumber = ParseHexNumber(lEditionArray[0]);

            switch (editionNumber)
            {
                case -1:
                    return "None";
                case 0:
                    return "Standard";
                case 1:
                    return "Enterprise";
                case 2:
                    return "Evaluation";
                case 3:
                    return "Sample";
                case 4:
                    return "BackOffice";
                case 5:
                    return "Select";
                case 8:
                    return "Upgraded Standard";
                case 9:
                    return "Upgraded Enterprise";
                case 10:
                    return "Coexistence";
                case 11:
                    return "Upgraded Coexistence";
                default:
                    return "Unable to determine edition: " + lEditionArray[0];
            }
        }

        private static int ParseHexNumber(string stringToConvert)
        {
            try
            {
                return System.Convert.ToInt32(stringToConvert, 16);
            }
            catch
            {
                return 99; // unknown result
            }
        }

        public override string ToString()
        {
            var lStrBuilder = new StringBuilder();
            lStrBuilder.AppendLine("Server     : " + Name);
            lStrBuilder.AppendLine("Product    : Microsoft Exchange Server " + GetEdition() + " Edition");
            lStrBuilder.AppendLine("Edition    : " + GetEdition());
            lStrBuilder.AppendLine("Version    : " + Version);
            lStrBuilder.AppendLine($"Roles Code : {RolesCode}");
            lStrBuilder.AppendLine("Roles...");
            lStrBuilder.AppendLine(GetRoles());

            return lStrBuilder.ToString();
        }
    }
}
