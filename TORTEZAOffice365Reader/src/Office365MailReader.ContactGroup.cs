/*
 * Turns one Exchange Web Services contact group into the reader's own distribution list item and
 * passes it on. The item is cast to ContactGroup and loaded. A DistListItem then gets a new ID
 * under the caller's folder. Each attachment is saved to the temp path by saveattachment and then
 * either read back into memory or just deleted, as the download filter says. Body, categories,
 * dates, flags, members and addresses are copied, most in a try of their own, so a property that
 * fails stays at its default and the rest still copy. The finished item goes to
 * f_objDownloadMail_eveContactfound, and then _eventO365ItemStatus reports success for the group's
 * unique ID. Failures are logged or swallowed, never passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;

// Importing Exchnage Web Service Repositories and Custom Reader Repositories
using Microsoft.Exchange.WebServices.Data;
using TORTEZA.Office365Reader;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using TORTEZA.Reader;
using TORTEZA.MessagingHelper;
using TORTEZA.Reader.Reader2;

namespace TORTEZA.Office365Reader
{
    partial class Office365MailReader : TORTEZA.Reader.Reader2.ICloudReader.ICloudReader
    {
        #region---#Private Methods--
        /// <summary>
        /// The JIT is told not to inline this method, so it keeps its own frame in the stack traces
        /// that the catch blocks below log.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void RetriveContactgroup(Item p_obj_Item, FolderID folderId, string p_FolderPath, ExchangeService p_ExchnageService, string p_username)
        {
            DistListItem objDistItem = null;

            ContactGroup objContactGroup = null;

            try
            {
                PropertySet groupPropertySet = new PropertySet(
                   BasePropertySet.FirstClassProperties,
                   ItemSchema.MimeContent,
                   ItemSchema.Body,
                   ItemSchema.Attachments,
                   ItemSchema.Categories,
                   ItemSchema.DateTimeCreated,
                   ItemSchema.DateTimeReceived,
                   ItemSchema.DateTimeSent,
                   ItemSchema.DisplayCc,
                   ContactGroupSchema.DisplayName,
                   ItemSchema.DisplayTo,
                   ContactGroupSchema.FileAs,
                   ItemSchema.Flag,
                   ItemSchema.Id,
                   ItemSchema.InReplyTo,
                   ItemSchema.ItemClass,
                   ItemSchema.LastModifiedName,
                   ItemSchema.LastModifiedTime,
                   ContactGroupSchema.Members,
                   ItemSchema.RetentionDate,
                   ItemSchema.Subject
                );

                // If the item is not a ContactGroup, the cast throws and the outer catch logs it.
                // No event or status is raised for that item.
                objContactGroup = (ContactGroup)p_obj_Item;
                // Load fetches the group's properties from the server before any of them are read
                // below. It is a network call, and its failure ends the method through the outer
                // catch.
                objContactGroup.Load();
                // The new ID joins the folder's reader, mailbox and folder IDs with a fresh GUID.
                // Loading the same group twice therefore gives two different IDs. Each attachment
                // ID below reuses this list ID as its parent.
                DistributionListID objDistID = new DistributionListID(folderId.m_objMailboxId.m_strReaderID,
                                                                      folderId.m_objMailboxId.m_strMailboxID,
                                                                      folderId.m_strFolderID,
                                                                      Guid.NewGuid().ToString());
                objDistItem = new DistListItem();
                objDistItem.DistList_ID = objDistID;

                try
                {
                    // If DisplayName cannot be read, the failure is ignored and DLName keeps its
                    // default.
                    objDistItem.DLName = objContactGroup.DisplayName;
                }
                catch
                {
                }
                // A stop request seen here returns before any event is raised, so the group is
                // neither passed on nor reported as done.
                if (m_IsStop)
                {
                    return;
                }
                // Begin Attachments
                try
                {
                    // Attachments is created only when the group says it has attachments.
                    // Otherwise it stays null rather than becoming an empty list.
                    if (objContactGroup.HasAttachments == true && objContactGroup.Attachments != null)
                    {
                        objDistItem.Attachments = new System.Collections.ArrayList();
                        foreach (Microsoft.Exchange.WebServices.Data.Attachment objAttachment in objContactGroup.Attachments)
                        {
                            if (m_IsStop)
                            {
                                // As at the stop check before, a stopped group is neither passed
                                // on with part of its attachments nor reported as done.
                                return;
                            }
                            try
                            {
                                // Each attachment gets its own fresh GUID under the list's ID, so
                                // two attachments with the same name still get distinct IDs.
                                AttachmentID objAttachmentID = new AttachmentID(folderId.m_objMailboxId.m_strReaderID,
                                                                                folderId.m_objMailboxId.m_strMailboxID,
                                                                                folderId.m_strFolderID,
                                                                                objDistID.strDistributionListID,
                                                                                ((Guid.NewGuid()).ToString()));

                                TORTEZA.SysMessagingItems.Attachment objAtt = new TORTEZA.SysMessagingItems.Attachment();

                                if (objAtt != null)
                                {

                                    // Inline attachments are marked as hidden.
                                    objAtt.Hidden = objAttachment.IsInline;
                                    objAtt.LastModificationTime = objAttachment.LastModifiedTime;

                                    objAtt.PathName = objAttachment.ContentLocation;
                                    objAtt.FileName = objAttachment.Name;
                                    objAtt.DisplayName = objAttachment.Name;

                                    objAtt.FileSize = objAttachment.Size;
                                    // Path.GetExtension gives an empty string for a name without a
                                    // dot, which the check below then tries to fill.
                                    objAtt.Extension = Path.GetExtension(objAttachment.Name);
                                    try
                                    {
                                        // An attachment named "Forwarded note" with content type
                                        // "message/rfc822" has no extension, but its type contains
                                        // "message", so it gets ".msg". A name such as "a.txt"
                                        // keeps ".txt" whatever its type.
                                        if (string.IsNullOrEmpty(objAtt.Extension))
                                        {
                                            if (!string.IsNullOrEmpty(objAttachment.ContentType))
                                            {
                                                if (objAttachment.ContentType.ToLower().Contains("message"))
                                                {
                                                    objAtt.Extension = ".msg";
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    // The as-cast gives null for attachments that are not file
                                    // attachments. That null is what saveattachment receives.
                                    FileAttachment fileAttachment = objAttachment as Microsoft.Exchange.WebServices.Data.FileAttachment;

                                    objAtt.Attachment_ID = objAttachmentID;
                                    TheradAttachmentData attachmentData = new TheradAttachmentData();
                                    attachmentData.attachmentName = objAttachment.Name;
                                    attachmentData.tmppath = m_DestinationTempPath;
                                    attachmentData.objFileAttach = fileAttachment;
                                    attachmentData.objAttachID = objAttachmentID;
                                    attachmentData.attachment = objAtt;
                                    attachmentData.username = p_username;

                                    string fileAttachPath = null;

                                    // saveattachment writes the content under
                                    // m_DestinationTempPath and reports the written file through
                                    // fileAttachPath. If the path stays null, File.Exists returns
                                    // false below and no bytes are read or deleted.
                                    saveattachment(objAttachment.Name, m_DestinationTempPath, fileAttachment, objAttachmentID, objAtt, p_username, ref fileAttachPath);


                                    ////File is already saved to a Path. Read it via File Handling
                                    if (m_downloadParams == null ||
                                          m_downloadParams.m_objGetParams == null ||
                                          m_downloadParams.m_objGetParams.AttachFilter == null ||
                                          m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll == false)
                                    {
                                        // This branch keeps the content unless the download
                                        // parameters, their get parameters and their AttachFilter
                                        // all exist and ExcludeAll is true. A null anywhere in
                                        // that chain counts as wanting the bytes.
                                        if (File.Exists(fileAttachPath))
                                        {
                                            // The whole file is read into memory before the temp
                                            // copy is deleted. If the delete fails, that failure
                                            // is swallowed and the file stays in the temp path.
                                            objAtt.AsArray = File.ReadAllBytes(fileAttachPath);

                                            try
                                            {
                                                File.Delete(fileAttachPath);
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When every attachment is excluded, the saved file is
                                        // only deleted, so the attachment keeps its name, size and
                                        // dates but gets no AsArray bytes.
                                        if (File.Exists(fileAttachPath))
                                        {
                                            try
                                            {
                                                File.Delete(fileAttachPath);
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                    }


                                    fileAttachment = null;

                                    // The attachment is added whether or not its bytes were read,
                                    // so excluded or missing content still leaves a metadata
                                    // entry.
                                    objDistItem.Attachments.Add(objAtt);
                                }

                            }
                            catch (Exception ex)
                            {

                                // A failure inside one attachment is logged with its stack trace.
                                // That attachment is not added, and the loop goes on with the next
                                // one.
                                ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Appointment():: InsideForeach  Attachments :: ", ex);
                                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                            }


                        }

                    }
                }
                catch (Exception ex)
                {
                    // As with a single failed attachment above, the failure is logged and the
                    // group goes on without the attachments not yet read.
                    ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContactgroup():: Attachments :: ", ex);
                    ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                }
                // End Attachments

                try
                {
                    if (objContactGroup.Body != null)
                    {
                        // BodyType is compared by its name, upper-cased, against "HTML". An HTML
                        // body goes to HTMLBody with leading whitespace trimmed; any other type
                        // puts Body.Text into Body. Only one of the two fields is set.
                        if (objContactGroup.Body != null && objContactGroup.Body.BodyType.ToString().ToUpper() == "HTML")
                        {
                            if (objContactGroup.Body != null)
                            {
                                objDistItem.HTMLBody = objContactGroup.Body.ToString().TrimStart();
                            }
                        }
                        else
                        {
                            if (objContactGroup.Body != null)
                            {
                                objDistItem.Body = objContactGroup.Body.Text;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (objContactGroup.Categories != null)
                    {
                        if (objContactGroup.Categories.Count > 0)
                        {
                            // The joined text starts as null, so the first category is taken as it
                            // is, with no leading separator.
                            string groupCategories = null;

                            foreach (var val in objContactGroup.Categories)
                            {
                                // Categories are joined with ";", so "Red" and "Blue" give
                                // "Red;Blue".
                                groupCategories = (groupCategories == null) ? val : groupCategories + ";" + val;
                            }

                            // A single category that is an empty string gives an empty result, and
                            // then Categories is left unset.
                            if (!string.IsNullOrEmpty(groupCategories))
                            {
                                objDistItem.Categories = groupCategories;
                            }
                            groupCategories = null;
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // From here on, most properties are copied in a try of their own. A property
                    // that is unavailable, or a null object such as Flag, throws. That failure is
                    // swallowed and only that field keeps its default.
                    objDistItem.CreationTime = objContactGroup.DateTimeCreated;
                }
                catch (Exception ex)
                {

                }




                try
                {
                    objDistItem.EntryID = objContactGroup.Id.UniqueId;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    objDistItem.FileAs = objContactGroup.FileAs;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // If the group has no flag, Flag is null and this throws. FlagDueBy and
                    // FlagStatus then keep their defaults.
                    objDistItem.FlagDueBy = objContactGroup.Flag.DueDate;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // FlagStatus is stored as the numeric value of the Exchange enum, not as its
                    // name.
                    objDistItem.FlagStatus = (int)objContactGroup.Flag.FlagStatus;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    objDistItem.FolderPath = p_FolderPath;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // Importance is also stored as the numeric value of its Exchange enum.
                    objDistItem.Importance = (int)objContactGroup.Importance;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    objDistItem.IPMClass = objContactGroup.ItemClass;
                }
                catch (Exception ex)
                {

                }


                try
                {
                    if (objContactGroup.Members != null)
                    {
                        // MemberCount is set even when it is zero, but the Members list is created
                        // only for a positive count. A group with no members therefore has
                        // MemberCount 0 and Members null.
                        objDistItem.MemberCount = objContactGroup.Members.Count;
                        if (objContactGroup.Members.Count > 0)
                        {
                            objDistItem.Members = new System.Collections.ArrayList();
                            foreach (GroupMember objGroupMem in objContactGroup.Members)
                            {
                                try
                                {
                                    // A member whose entry throws is skipped, so Members can end
                                    // up with fewer entries than MemberCount.
                                    DistListEntry objDistEntry = new DistListEntry();

                                    // The address and the name are both kept when the member has them.
                                    if (objGroupMem.AddressInformation != null && objGroupMem.AddressInformation.Address != null)
                                    {
                                        objDistEntry.EmailID = objGroupMem.AddressInformation.Address;
                                    }

                                    if (objGroupMem.AddressInformation != null && objGroupMem.AddressInformation.Name != null)
                                    {
                                        objDistEntry.Name = objGroupMem.AddressInformation.Name;
                                    }

                                    // The entry is added even when the member has neither an
                                    // address nor a name, so empty entries are kept.
                                    objDistItem.Members.Add(objDistEntry);

                                }
                                catch (Exception ex)
                                {

                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    objDistItem.CC = objContactGroup.DisplayCc;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // To takes InReplyTo when the group has it, and falls back to DisplayTo
                    // otherwise.
                    if (objContactGroup.InReplyTo != null)
                    {
                        objDistItem.To = objContactGroup.InReplyTo;
                    }
                    else
                    {
                        objDistItem.To = objContactGroup.DisplayTo;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    objDistItem.ReceivedTime = objContactGroup.DateTimeReceived;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    objDistItem.Subject = objContactGroup.Subject;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    objDistItem.Size = objContactGroup.Size;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // Every contact group is typed as Contact, whatever its item class.
                    objDistItem.m_objIPMClassType = IPMClassType.Contact;
                }
                catch (Exception ex)
                {
                }





                if (objDistItem != null)
                {
                    // The item is raised to the event before success is reported for it. If the
                    // group's Id is null, the status call throws after the event has already
                    // fired, and the outer catch logs that failure.
                    f_objDownloadMail_eveContactfound(objDistItem);

                    _eventO365ItemStatus(true, objContactGroup.Id.UniqueId.ToString());
                }

            }
            catch (Exception ex)
            {
                // This catch covers a failed cast or Load, a failure in the event handlers, and
                // any other step without its own catch. The failure is logged with its stack trace
                // and no success status is sent.
                ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContactgroup :: ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
        }
        #endregion

    }

}
