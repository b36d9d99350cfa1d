/*
 * Defines public string constants naming message fields (subject, sender address, received time,
 * attachment names and count, body variants) and one inline-attachment label; the class has no
 * other members.
 */
namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// For detail information refer http://www.fileformat.info/format/outlookmsg/
    /// </summary>
    public class MessageCLASS
    {
        /// <summary>
        /// Unlike the other field keys, this value keeps its capital letter, so any case-sensitive
        /// comparison against it must match exactly.
        /// </summary>
        public const string Subject                 = "Subject";
        public const string SenderEmailAddress      = "senderemailaddress";
        public const string ReceivedDateTime        = "receiveddatetime";
        public const string AttachmentsFileName = "attachmentsfilename";
        public const string AttachmentCount = "attachmentcount";
        public const string RTFBody = "rtfbody";
        public const string Body = "body";
        public const string HTMLBody = "htmlbody";

        /// <summary>
        /// This label is kept apart from the field keys above and has a mixed-case value.
        /// </summary>
        public const string STR_INLINE_ATTACHMENT = "InlineAttachment";

    }
}
