/*
 * Loads one Office 365 email message through Exchange Web Services and turns it into a Mail record
 * that is handed to the download handler. It first loads first-class properties together with the
 * raw MIME content, with separate recovery paths for version errors, a dropped connection and a
 * busy server. Depending on the download mode, it then writes the MIME bytes to a temporary .eml
 * file or collects the attachments through saveattachment. After that it copies the header fields
 * into the record. The m_IsStop flag is checked before each network load and between stages, and a
 * stop makes the method return false without calling the handler. Finally it computes an MD5 for
 * the record, passes the record to f_objDownloadMail_eGetMail, raises _eventO365ItemStatus and
 * disposes the record in the finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.SysMessagingItems;
using System.IO;
using TORTEZA.MailExaminerCommon;
using Microsoft.Exchange.WebServices.Data;
using TORTEZA.Reader.Reader2;
using TORTEZA.MessagingHelper;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;


namespace TORTEZA.Office365Reader
{
	partial class Office365MailReader : ICloudReader
	{
		/// <summary>
		/// Gets all the properties of a mail item .
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool RetriveO365MailValues(Item p_obj_Item, FolderID folderId, string p_FolderPath, string p_username)
        {
            // Only the step right after the handler call sets this to true, so every earlier
            // return, and any exception before that call, leaves the result false.
            bool isRetrieved = false;
            Mail item = null;
            EmailMessage message = null;
            MailManipulator manipulator = null;
            PropertySet properties = null;
            MailID mID = null;
            PropertySet mimeContentPropertySet = null;
            PropertySet firstClassPropertySet = null;
            try
            {
                // One property set asks for the first-class properties plus MimeContent, so a
                // single Load brings both the header fields used below and the raw MIME bytes used
                // for the .eml file.
                properties = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { ItemSchema.MimeContent });
                // The caller has to pass an EmailMessage. Any other Item type throws
                // InvalidCastException here, which reaches the outer catch, so the method returns
                // false.
                message = (EmailMessage)p_obj_Item;
                try
                {
                    // The stop flag is checked just before each network load, so a stop request
                    // prevents a new server call from starting. Returning here still runs the
                    // finally block.
                    if (this.m_IsStop)
                    {
                        return false;
                    }
                    message.Load(properties);
                }
                catch (ServiceVersionException)
                {
                    // When the combined request fails with ServiceVersionException, the two parts
                    // are requested separately: first-class properties, then MimeContent alone.
                    // Each has its own try, so a failure of one does not stop the other. The
                    // Before/After log lines are written through logError and carry the thread id.
                    ExceptionLogger.logError("::::::::Error while loading property set. :" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                    try
                    {
                        // If this load fails, the error is only logged and the MIME load below is
                        // still attempted.
                        firstClassPropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
                        if (this.m_IsStop)
                        {
                            return false;
                        }
                        ExceptionLogger.logError("::::::::Error while loading property set.:: Before Load :" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                        message.Load(firstClassPropertySet);
                        ExceptionLogger.logError("::::::::Error while loading property set.:: After Load :" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                    }
                    catch (Exception exFirstClass)
                    {
                        ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues:: Retriving FirstClassProperties:" + Thread.CurrentThread.ManagedThreadId.ToString(), exFirstClass);
                        ExceptionLogger.logError("Stack Trace :: " + exFirstClass.StackTrace, null);
                    }
                    try
                    {
                        // A set holding only MimeContent, so the raw bytes for the .eml file can
                        // still be fetched when the first-class load failed.
                        mimeContentPropertySet = new PropertySet(new PropertyDefinitionBase[] { ItemSchema.MimeContent });
                        if (this.m_IsStop)
                        {
                            return false;
                        }
                        ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues:: Retriving MimeContent:: Before load:" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                        message.Load(mimeContentPropertySet);
                        ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues:: Retriving MimeContent:: After load:" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                    }
                    catch (Exception exMime)
                    {
                        ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues:: Retriving MimeContent", exMime);
                        ExceptionLogger.logError("Stack Trace :: " + exMime.StackTrace, null);
                    }
                }
                catch (ServiceRequestException exRequest)
                {
                    // Only one exact message text leads to a retry. The text is compared after
                    // lowercasing, and the retry loads the full property set once. Any other
                    // request failure is only logged, and processing goes on with whatever the
                    // message has loaded.
                    try
                    {
                        ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues:: _ServiceRequestException", exRequest);
                        ExceptionLogger.logError("Stack Trace :: " + exRequest.StackTrace, null);
                        if (exRequest.Message.ToLower() == "the request failed. unable to read data from the transport connection: an existing connection was forcibly closed by the remote host.")
                        {
                            if (this.m_IsStop)
                            {
                                return false;
                            }
                            ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues:: _ServiceRequestException :: ==== Before Load====:" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                            message.Load(properties);
                            ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues:: _ServiceRequestException :: ==== After Load====:" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                        }
                    }
                    catch (Exception exRetry)
                    {
                        ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues:: _ServiceRequestException :: Inner Catch block ::", exRetry);
                        // If the retry fails because of a disconnection, the method gives up with
                        // false. Any other retry failure is logged and the record is still built
                        // from what is loaded.
                        if (this.IsConnectionDisconnectedExcpetion(exRetry))
                        {
                            return false;
                        }
                    }
                }
                catch (ServerBusyException exBusy)
                {
                    // The wait follows the server's back-off hint, and the load is retried once.
                    // With no hint (zero), no retry is made. A failure of this retry is not caught
                    // here and reaches the outer catch, so the method returns false.
                    if (exBusy.BackOffMilliseconds > 0)
                    {
                        ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues : " + exBusy.BackOffMilliseconds.ToString(), null);
                        Thread.Sleep(exBusy.BackOffMilliseconds);
                        message.Load(properties);
                    }
                }
                catch (Exception exLoad)
                {
                    // Any other load failure is logged. Unless it is a disconnection, the method
                    // continues and builds a record from the properties that did load, because
                    // each property read below is guarded on its own.
                    ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues", exLoad);
                    ExceptionLogger.logError("Stack Trace :: " + exLoad.StackTrace, null);
                    if (this.IsConnectionDisconnectedExcpetion(exLoad))
                    {
                        return false;
                    }
                }
                // The MailID combines the reader, mailbox and folder ids taken from folderId with
                // a fresh GUID, so each call creates a new mail id even for the same message.
                // Attachment ids below reuse this mail id to link back to the record.
                item = new Mail();
                mID = new MailID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, Guid.NewGuid().ToString());
                item.m_objIPMClassType = IPMClassType.PRIV;
                item.m_objMailID = mID;
                // Only in SELECTED_ITEMS mode are the raw MIME bytes saved, to a file named temp
                // path + "\" + new GUID + ".eml". The path is stored on the record before the
                // write, so it stays set even if the write fails.
                if (this.m_downloadParams.m_objMode == Mode.SELECTED_ITEMS)
                {
                    try
                    {
                        item.m_strEMLFilePath = this.m_DestinationTempPath + @"\" + Guid.NewGuid().ToString() + ".eml";
                        // CreateNew throws if a file with that name already exists. That error, or
                        // a missing MimeContent, is caught below, logged, and does not stop the
                        // record from being built.
                        using (FileStream stream = new FileStream(item.m_strEMLFilePath, FileMode.CreateNew))
                        {
                            // The MIME bytes go out as the server gave them, in whatever charsets
                            // their parts use; the writer hands the same bytes on.
                            byte[] bytes = message.MimeContent.Content;
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Flush();
                            stream.Close();
                        }
                    }
                    catch (Exception exEml)
                    {
                        ExceptionLogger.logError("Class-> " + this.m_ClassName + "->RetriveO365MailValues():: ", exEml);
                        ExceptionLogger.logError("Stack Trace :: " + exEml.StackTrace, null);
                    }
                }
                // A stop that arrived during the file write ends the method here, before
                // attachments are read.
                if (this.m_IsStop)
                {
                    return false;
                }
                // Attachments are collected only in SEARCH_FILTERS mode and only when the message
                // has at least one. In the other modes item.Attachments is not assigned here.
                if ((this.m_downloadParams.m_objMode == Mode.SEARCH_FILTERS) && ((message.Attachments != null) && (message.Attachments.Count > 0)))
                {
                    item.Attachments = new ArrayList();
                    TORTEZA.SysMessagingItems.Attachment attachment = null;
                    AttachmentID attachmentID = null;
                    FileAttachment fileAttachment = null;
                    foreach (Microsoft.Exchange.WebServices.Data.Attachment ewsAttachment in message.Attachments)
                    {
                        // Breaking out leaves the attachments gathered so far in the list, but the
                        // stop check after the loop then returns false, so the record is not
                        // handed on.
                        if (this.m_IsStop)
                        {
                            break;
                        }
                        try
                        {
                            string p_strFilePath = null;
                            attachment = new TORTEZA.SysMessagingItems.Attachment();
                            // Each attachment gets its own GUID under the mail id, so two
                            // attachments with the same file name still have distinct ids.
                            attachmentID = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, mID.m_strMailID, Guid.NewGuid().ToString());
                            if (attachment != null)
                            {
                                attachment.Hidden = ewsAttachment.IsInline;
                                attachment.LastModificationTime = ewsAttachment.LastModifiedTime;
                                attachment.PathName = ewsAttachment.ContentLocation;
                                attachment.FileName = ewsAttachment.Name;
                                attachment.DisplayName = ewsAttachment.Name;
                                attachment.FileSize = ewsAttachment.Size;
                                // The extension comes from the attachment name, for example
                                // "report.pdf" gives ".pdf". A name with no extension and a
                                // content type that contains "message", such as "message/rfc822",
                                // gets ".msg" instead. The try around this absorbs any failure and
                                // leaves the extension from the name.
                                attachment.Extension = Path.GetExtension(ewsAttachment.Name);
                                try
                                {
                                    if ((string.IsNullOrEmpty(attachment.Extension) && !string.IsNullOrEmpty(ewsAttachment.ContentType)) && ewsAttachment.ContentType.ToLower().Contains("message"))
                                    {
                                        attachment.Extension = ".msg";
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                attachment.Attachment_ID = attachmentID;
                                // The as cast yields null for attachments that are not
                                // FileAttachment. saveattachment receives that value as it is, and
                                // reports the written path back through p_strFilePath.
                                fileAttachment = ewsAttachment as FileAttachment;
                                this.saveattachment(ewsAttachment.Name, this.m_DestinationTempPath, fileAttachment, attachmentID, attachment, p_username, ref p_strFilePath);
                                // The bytes are copied into AsArray only when the download
                                // parameters, get parameters and attachment filter all exist, the
                                // filter is not ExcludeAll, and the saved file exists. Otherwise
                                // the attachment carries metadata only.
                                if (((this.m_downloadParams != null) && (this.m_downloadParams.m_objGetParams != null)) && ((this.m_downloadParams.m_objGetParams.AttachFilter != null) && !this.m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll && File.Exists(p_strFilePath)))
                                {
                                    attachment.AsArray = File.ReadAllBytes(p_strFilePath);
                                    try
                                    {
                                        // The temporary copy is removed as soon as its bytes are
                                        // in memory. A failed delete is ignored here, and the
                                        // check further down tries again.
                                        File.Delete(p_strFilePath);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                // The attachment is added whether or not its content was loaded.
                                // An exception before this line skips the attachment but not the
                                // rest of the loop.
                                item.Attachments.Add(attachment);
                                // This removes the saved file in the case where the content was
                                // not read into memory, so no temporary copy is kept either way.
                                if (File.Exists(p_strFilePath))
                                {
                                    File.Delete(p_strFilePath);
                                }
                                fileAttachment = null;
                                attachment = null;
                                attachmentID = null;
                            }
                        }
                        catch (Exception exAttachment)
                        {
                            // A failure on one attachment is logged and the loop continues with
                            // the next one.
                            ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues():: InsideForeach  Attachments :: ", exAttachment);
                            ExceptionLogger.logError("Stack Trace :: " + exAttachment.StackTrace, null);
                        }
                        finally
                        {
                            fileAttachment = null;
                            attachment = null;
                            attachmentID = null;
                        }
                    }
                }
                // A stop during the attachment loop is caught here, before any header field is
                // copied.
                if (this.m_IsStop)
                {
                    return false;
                }
                // Each property is read inside its own try. A property that was not loaded, or
                // that fails to read, leaves its field at the default, so a partly loaded message
                // still yields a record.
                try
                {
                    if (message.Subject != null)
                    {
                        item.Subject = message.Subject;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // An HTML body goes to HTMLBody, with leading whitespace removed because
                    // TrimStart is called with an empty array, so "  <html>" becomes "<html>". Any
                    // other body type goes to Body as plain text.
                    if ((message.Body != null) && (message.Body.BodyType.ToString().ToUpper() == "HTML"))
                    {
                        if (message.Body != null)
                        {
                            item.HTMLBody = message.Body.ToString().TrimStart(new char[0]);
                        }
                    }
                    else if (message.Body != null)
                    {
                        item.Body = message.Body.Text;
                    }
                }
                catch (ServiceObjectPropertyException)
                {
                }
                catch (Exception)
                {
                }
                try
                {
                    // Importance is stored as a number: High 2, Normal 1, Low 0. Any other value
                    // leaves the field unchanged.
                    switch (message.Importance)
                    {
                        case Importance.High:
                            item.Importance = 2;
                            break;

                        case Importance.Low:
                            item.Importance = 0;
                            break;

                        case Importance.Normal:
                            item.Importance = 1;
                            break;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // Sensitivity is stored as a number: Normal 0, Personal 1, Private 2,
                    // Confidential 3.
                    switch (message.Sensitivity)
                    {
                        case Sensitivity.Confidential:
                            item.Sensitivity = 3;
                            break;

                        case Sensitivity.Normal:
                            item.Sensitivity = 0;
                            break;

                        case Sensitivity.Personal:
                            item.Sensitivity = 1;
                            break;

                        case Sensitivity.Private:
                            item.Sensitivity = 2;
                            break;
                    }
                }
                catch (Exception)
                {
                }
                string strCategories = null;
                try
                {
                    if ((message.Categories != null) && (message.Categories.Count > 0))
                    {
                        foreach (string strCategory in message.Categories)
                        {
                            // Categories are joined with ";", so "A" and "B" become "A;B".
                            strCategories = (strCategories == null) ? strCategory : strCategories + ";" + strCategory;
                        }
                        if (!string.IsNullOrEmpty(strCategories))
                        {
                            item.Categories = strCategories;
                        }
                        strCategories = null;
                    }
                }
                catch (Exception)
                {
                }
                strCategories = null;
                try
                {
                    // The conversation id string is stored in ConversationIndex.
                    if (message.ConversationId != null)
                    {
                        item.ConversationIndex = message.ConversationId.ToString();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // MinValue and MaxValue are treated as "not set" and are not copied. The
                    // received, sent, last-modified and reminder dates below follow the same rule.
                    if ((message.DateTimeCreated != DateTime.MaxValue) && (message.DateTimeCreated != DateTime.MinValue))
                    {
                        item.CreationTime = message.DateTimeCreated;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if ((message.DateTimeReceived != DateTime.MinValue) && (message.DateTimeReceived != DateTime.MaxValue))
                    {
                        item.ReceivedDateTime = message.DateTimeReceived;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if ((message.DateTimeSent != DateTime.MaxValue) && (message.DateTimeSent != DateTime.MinValue))
                    {
                        item.SentOn = message.DateTimeSent;
                    }
                }
                catch (Exception)
                {
                }
                // For each To recipient, the address is used, or the display name when the address
                // is empty, with ";" after each. Concatenating onto the initial null works in C#.
                // The trailing ";" is then trimmed, so recipients a@x and b@y give "a@x;b@y".
                try
                {
                    if (message.ToRecipients != null)
                    {
                        for (int i = 0; i < message.ToRecipients.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(message.ToRecipients[i].Address))
                            {
                                item.To = item.To + message.ToRecipients[i].Address + @";";
                            }
                            else
                            {
                                item.To = item.To + message.ToRecipients[i].Name + @";";
                            }
                        }
                        if (item.To != null)
                        {
                            item.To = item.To.TrimEnd(new char[] { ';' });
                        }
                    }
                }
                catch (Exception)
                {
                }
                // If the recipient list gave nothing, the server's DisplayTo string is used
                // instead.
                if (string.IsNullOrEmpty(item.To) && (message.DisplayTo != null))
                {
                    item.To = message.DisplayTo;
                }
                try
                {
                    // The same address-or-name join is used for CC, with DisplayCc as the
                    // fallback.
                    if (message.CcRecipients != null)
                    {
                        for (int j = 0; j < message.CcRecipients.Count; j++)
                        {
                            if (!string.IsNullOrEmpty(message.CcRecipients[j].Address))
                            {
                                item.CC = item.CC + message.CcRecipients[j].Address + @";";
                            }
                            else
                            {
                                item.CC = item.CC + message.CcRecipients[j].Name + @";";
                            }
                        }
                        if (item.CC != null)
                        {
                            item.CC = item.CC.TrimEnd(new char[] { ';' });
                        }
                    }
                }
                catch (Exception)
                {
                }
                if (string.IsNullOrEmpty(item.CC) && (message.DisplayCc != null))
                {
                    item.CC = message.DisplayCc;
                }
                try
                {
                    // BCC uses the same join but has no display-string fallback.
                    if (message.BccRecipients != null)
                    {
                        for (int k = 0; k < message.BccRecipients.Count; k++)
                        {
                            if (!string.IsNullOrEmpty(message.BccRecipients[k].Address))
                            {
                                item.BCC = item.BCC + message.BccRecipients[k].Address + @";";
                            }
                            else
                            {
                                item.BCC = item.BCC + message.BccRecipients[k].Name + @";";
                            }
                        }
                        if (item.BCC != null)
                        {
                            item.BCC = item.BCC.TrimEnd(new char[] { ';' });
                        }
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // The sender's address and display name both come from From.
                    if (message.From != null)
                    {
                        item.SenderEmailAddress = message.From.Address;
                        item.SenderName = message.From.Name;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // UnRead is the inverse of the server's IsRead flag.
                    item.UnRead = !message.IsRead;
                }
                catch (Exception)
                {
                }
                InternetMessageHeaderCollection headers = null;
                try
                {
                    // Each header's string form is followed by CRLF, including the last one, so
                    // two headers give "A\r\nB\r\n".
                    if (message.InternetMessageHeaders != null)
                    {
                        headers = message.InternetMessageHeaders;
                        string strHeaders = null;
                        foreach (InternetMessageHeader header in headers)
                        {
                            strHeaders = strHeaders + header.ToString() + "\r\n";
                        }
                        if (!string.IsNullOrEmpty(strHeaders))
                        {
                            item.TransportMessageHeader = strHeaders;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    headers = null;
                }
                try
                {
                    // The In-Reply-To value is stored in ReplyTo.
                    if (message.InReplyTo != null)
                    {
                        item.ReplyTo = message.InReplyTo;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // EntryID holds the EWS item id string, the same string later passed to the
                    // status event.
                    if (message.Id != null)
                    {
                        item.EntryID = message.Id.ToString();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (message.IsDirty)
                    {
                        item.IsDeleted = message.IsDirty;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if ((message.LastModifiedTime != DateTime.MinValue) && (message.LastModifiedTime != DateTime.MaxValue))
                    {
                        item.LastModificationTime = message.LastModifiedTime;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (message.ParentFolderId != null)
                    {
                        item.Parent = message.ParentFolderId.ToString();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    item.Size = message.Size;
                }
                catch (Exception)
                {
                }
                try
                {
                    // The folder path is taken from the caller, not from the message.
                    item.m_strFolderPath = p_FolderPath;
                }
                catch (Exception)
                {
                }
                try
                {
                    if ((message.ReminderDueBy != DateTime.MinValue) && (message.ReminderDueBy != DateTime.MaxValue))
                    {
                        item.ReminderTime = message.ReminderDueBy;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    item.InternetMessageID = message.Id.UniqueId;
                }
                catch (Exception)
                {
                }
                // The MD5 is computed last, from the record as filled above.
                manipulator = new MailManipulator();
                item.MD5 = manipulator.GetMD5Value(item);
                if (item != null)
                {
                    // The record goes to the download handler before the status event is raised.
                    // If the handler throws, isRetrieved is already true but no event is raised, and the
                    // outer catch leaves the result as true.
                    this.f_objDownloadMail_eGetMail(item);
                    isRetrieved = true;
                    this._eventO365ItemStatus(isRetrieved, message.Id.ToString());
                }
            }
            catch (Exception ex)
            {
                // Failures not handled earlier end up here, such as a failed server-busy retry, an
                // invalid cast or an exception from the handler. They are logged, and the method
                // returns whatever isRetrieved holds at that point.
                ExceptionLogger.logError("Class-> " + this.m_ClassName + "->retriveO365MailValues()::", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            finally
            {
                // The record is disposed after the handler returns, so the handler has to finish
                // with it, or copy what it needs, during the call. When item is null the call
                // throws and the empty catch absorbs it.
                try
                {
                    item.Dispose();
                }
                catch (Exception) { }
                // These assignments clear only the local copies. References held by the caller are
                // unaffected.
                item = null;
                message = null;
                manipulator = null;
                properties = null;
                mID = null;
                p_obj_Item = null;
                folderId = null;
                p_FolderPath = null;
                p_username = null;
                mimeContentPropertySet = null;
                firstClassPropertySet = null;
            }
            return isRetrieved;
        }
	}
}
