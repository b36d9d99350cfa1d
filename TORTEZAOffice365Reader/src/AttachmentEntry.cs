/*
 * Serializable record that pairs an attachment object with a path string, which starts empty
 * rather than null.
 */
using System;
namespace TORTEZA.Office365Reader
{
    [Serializable]
    public class AttachmentEntry
    {
        public string Attachment_Path;
        public TORTEZA.SysMessagingItems.Attachment attachment;

        public AttachmentEntry()
        {
            Attachment_Path = string.Empty;
        }
    }
}
