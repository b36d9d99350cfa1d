/*
 * Declares nested holder types inside the Office365MailReader partial class. TheradData carries
 * one mail item with its folder, path and user and mail identifiers. FetchContactsContext pairs a
 * reader with such data so that RunFetchContacts can hand it to that reader's FetchContacts.
 * getWeekDays passes a weekday straight through.
 */
using System;

using TORTEZA.Reader.Reader2.ICloudReader;
using Microsoft.Exchange.WebServices.Data;

using TORTEZA.SysMessagingItems;
using TORTEZA.MessagingHelper;
using System.Resources;


namespace TORTEZA.Office365Reader
{
    partial class Office365MailReader : ICloudReader
    {
        #region TheradData

        internal class TheradData : IDisposable
        {
            public Item p_obj_Item { get; set; }
            public FolderID folderId { get; set; }
            public string p_FolderPath { get; set; }
            public string MailId { get; set; }
            public string UserID { get; set; }

            /// <summary>
            /// Only sets each property to null, which drops the references without disposing the
            /// Item, and swallows any exception.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    if (this != null)
                    {
                        p_obj_Item = null;
                        folderId = null;
                        p_FolderPath = null;
                        MailId = null;
                        UserID = null;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        #endregion

        /// <summary>
        /// Public fields only, with no behaviour; callers fill and read them directly.
        /// </summary>
        internal class TheradAttachmentData
        {
            public string attachmentName;
            public string tmppath;
            public FileAttachment objFileAttach;
            public TORTEZA.SysMessagingItems.Attachment attachment;
            public string username;
            public AttachmentID objAttachID;

        }

        /// <summary>
        /// Carries one contact to the task that fetches it.
        /// </summary>
        internal class FetchContactsContext
        {
            public Office365MailReader reader;
            public TheradData f_objThreadData;

            /// <summary>
            /// Both fields must be set first; a null reader makes this call throw
            /// NullReferenceException.
            /// </summary>
            public void RunFetchContacts()
            {
                reader.FetchContacts(f_objThreadData);
            }
        }

        /// <summary>
        /// The weekday of a relative yearly pattern, as Yearly.WeekDaysEnum holds it.
        /// </summary>
        private DayOfTheWeek getWeekDays(DayOfTheWeek p_DayOfTheWeek)
        {
            // No conversion happens here: the same value comes back.
            return p_DayOfTheWeek;
        }
    }
}
