using System;
using System.Security.Cryptography;
using System.Text;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Works out values from an item's content.
    /// </summary>
    public class MailManipulator
    {
        /// <summary>
        /// The MD5 of what makes the item the same message wherever it is stored (for a mail its
        /// subject, sender, recipients, sending time, message id and body; for an appointment its
        /// subject, place and time), as 32 hex digits. Two copies of one message give one value.
        /// </summary>
        public string GetMD5Value(GenericMessageItem p_objItem)
        {
            object[] parts = new object[0];
            Mail mail = p_objItem as Mail;
            AppointmentItem appointment = p_objItem as AppointmentItem;
            if (mail != null)
            {
                parts = new object[] { mail.Subject, mail.SenderEmailAddress, mail.To, mail.CC, mail.BCC, mail.SentOn.Ticks, mail.InternetMessageID, mail.Body };
            }
            else if (appointment != null)
            {
                parts = new object[] { appointment.Subject, appointment.Location, appointment.Start.Ticks, appointment.End.Ticks, appointment.Duration };
            }
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(p_objItem.GetType().Name + "\n" + string.Join("\n", parts)));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
