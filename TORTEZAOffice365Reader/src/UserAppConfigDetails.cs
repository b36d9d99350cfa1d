/*
 * Serves four fixed settings as strings: inline image formats, a retry sleep value, an attachment
 * limit and blocked file extensions. getValue picks one setting by its key name, and every other
 * key yields null.
 */
using TORTEZA.MessagingHelper;
using TORTEZA.SysMessagingItems;
using System.Net.Mail;
using System.Resources;

namespace TORTEZA.Office365Reader
{
    class UserAppConfigDetails
    {
        string InlineImagesFileFormat = "JPEG,JPG,JPE,JFIF,TIFF,PNG,GIF,BMP,DIB";
        /// <summary>
        /// Numeric values are kept as text, unparsed.
        /// </summary>
        string RetrySleep = "10000";
        string AttachmentLimit = "30.0";
        /// <summary>
        /// Both lists are single comma-separated strings: image formats are upper-case without
        /// dots, and extensions are lower-case with a leading dot.
        /// </summary>
        string BlockedExtensions = ".ade,.adp,.app,.asp,.bas,.bat,.cer,.chm,.cmd,.com,.cpl,.crt,.csh,.der,.exe,.fxp,.gadget,.hlp,.hta,.inf,.ins,.isp,.its,.jsp,.jse,.ksh,.lnk,.mad,.maf,.mag,.mam,.maq,.mar,.mas,.mat,.mau,.mav,.maw,.mda,.mdb,.mde,.mdt,.mdw,.mdz,.msc,.msh,.msh1,.msh2,.mshxml,.msh1xml,.msh2xml,.msi,.msp,.mst,.ops,.pcd,.pif,.plg,.prf,.prg,.pst,.reg,.scf,.scr,.sct,.shb,.shs,.ps1,.ps1xml,.ps2,.ps2xml,.psc1,.psc2,.tmp,.url,.vb,.vbe,.vbs,.vsmacros,.vsw,.ws,.wsc,.wsf,.wsh,.xnk";
        
        internal string getValue(string key)
        {
            try
            {
                if (!string.IsNullOrEmpty(key))
                {
                    // Matching is exact and case-sensitive, so "retrysleep" returns null.
                    switch (key)
                    {
                        case "AttachmentLimit":
                            return AttachmentLimit;
                        case "BlockedExtensions":
                            return BlockedExtensions;
                        case "RetrySleep":
                            return RetrySleep;
                        case "InlineImagesFileFormat":
                            return InlineImagesFileFormat;
                    }
                }
            }
            catch { }
            // Reached for a null, empty or unmatched key.
            return null;
        }
    }
}
