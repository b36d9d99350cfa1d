/*
 * Turns one Exchange Web Services contact into the program's own ContactItem and passes it on
 * through events. RetriveContact first loads the contact from the server with a wide property set.
 * If that load fails, it falls back to narrower loads, retries on dropped connections, or waits
 * out a server-busy back-off. It then builds the ContactItem with freshly generated IDs and
 * downloads each attachment to a temporary file, keeping the bytes only when the attachment filter
 * allows it. Each contact field is copied in its own guarded block, so a missing or unreadable
 * field leaves only that field unset. Throughout, the shared m_IsStop flag is checked so that a
 * stop request ends the work early with a false result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader;
using TORTEZA.SysMessagingItems;

using Microsoft.Exchange.WebServices.Data;

namespace TORTEZA.Office365Reader
{
    internal partial class Office365MailReader : ICloudReader, IReader2, IReader
    {
        #region Function  ------------------------------------------  RetriveContact

        /// <summary>
        /// The JIT never inlines this method, so it keeps its own frame in the stack traces it
        /// logs. It returns true only when the whole contact was built and both events fired. It
        /// returns false on a stop request, on a lost connection, or on an exception that escapes
        /// to the outer catch. Most field-level failures are swallowed, so a true result can still
        /// mean a partly filled contact.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool RetriveContact(Microsoft.Exchange.WebServices.Data.Item p_obj_Item, FolderID folderId, string p_FolderPath, ExchangeService p_ExchnageService, string p_username)
        {
            // Stays false on every early return and is set to true only after the contact-found
            // event has been raised.
            bool blnretval = false;
            ContactItem obj_Con = null;

            try
            {
                // Five extended property definitions: three by bare tag and two inside named
                // property sets. Each is added to the load set below and read back later with
                // TryGetProperty. The variable names are the only labels the code gives them, and
                // later code fills the fields of the same name from them.
                ExtendedPropertyDefinition extPropDefHobbies = new ExtendedPropertyDefinition(0x3A43, MapiPropertyType.String);
                ExtendedPropertyDefinition extPropDefSchool = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x80E9, MapiPropertyType.String);
                ExtendedPropertyDefinition extPropDefLocation = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, 0x8208, MapiPropertyType.String);
                ExtendedPropertyDefinition extPropDefPersonalHomePage = new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String);
                ExtendedPropertyDefinition extPropDefTitle = new ExtendedPropertyDefinition(0x3A45, MapiPropertyType.String);

                // The full request is the first-class properties plus MIME content, the extended
                // properties collection, ContactSource and Profession, with the five extended
                // definitions added next. Later retries reuse this same set, so any change here
                // changes every retry too.
                PropertySet oPSFirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { ItemSchema.MimeContent, ServiceObjectSchema.ExtendedProperties, ContactSchema.ContactSource, ContactSchema.Profession });

                oPSFirstClassProperties.Add(extPropDefHobbies);
                oPSFirstClassProperties.Add(extPropDefSchool);
                oPSFirstClassProperties.Add(extPropDefLocation);
                oPSFirstClassProperties.Add(extPropDefPersonalHomePage);
                oPSFirstClassProperties.Add(extPropDefTitle);

                // A non-Contact item makes this cast throw; the outer catch logs it and the method
                // returns false before any event fires.
                Contact o365Item = (Contact)p_obj_Item;

                try
                {
                    // A stop request is honoured before each round trip to the server, so a
                    // cancelled run returns false without raising either event.
                    if (m_IsStop)
                    {
                        return false;
                    }
                    // A single Load fills every requested property at once; the catch blocks below
                    // decide what to do when it fails.
                    o365Item.Load(oPSFirstClassProperties);
                }
                catch (Microsoft.Exchange.WebServices.Data.ServiceVersionException)
                {
                    // A ServiceVersionException means the server rejected part of the wide set, so
                    // the code falls back to two narrower loads. The first load is first-class
                    // properties only, and the second is MIME content only. Each has its own try,
                    // so one failing does not stop the other. The five extended definitions are
                    // not requested in this path.
                    ExceptionLogger.logError("::::::::Error while loading property set. ", null);
                    try
                    {
                        PropertySet oPSPropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
                        if (m_IsStop)
                        {
                            return false;
                        }
                        o365Item.Load(oPSPropertySet);
                    }
                    catch (Exception ex1)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact:: Retriving FirstClassProperties", ex1);
                        ExceptionLogger.logError("Stack Trace :: " + ex1.StackTrace, null);
                    }
                    try
                    {
                        PropertySet oPSMimeContentProperties = new PropertySet(ItemSchema.MimeContent);
                        if (m_IsStop)
                        {
                            return false;
                        }
                        o365Item.Load(oPSMimeContentProperties);
                    }
                    catch (Exception ex1)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact:: Retriving MimeContent", ex1);
                        ExceptionLogger.logError("Stack Trace :: " + ex1.StackTrace, null);
                    }
                }
                catch (Microsoft.Exchange.WebServices.Data.ServiceRequestException reqEx)
                {
                    try
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact:: _ServiceRequestException", reqEx);
                        ExceptionLogger.logError("Stack Trace :: " + reqEx.StackTrace, null);

                        // Only this one exact dropped-connection message triggers a retry. Both
                        // sides are lowered, so letter case in the server's text does not matter.
                        // Any other request error is logged and the method goes on with whatever
                        // the item already holds.
                        if (reqEx.Message.ToLower() == @"The request failed. Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host.".ToLower())
                        {
                            // KeepAlive is switched on for the shared service object before the
                            // retry, so it stays on for later requests made through it as well.
                            p_ExchnageService.KeepAlive = true;
                            if (m_IsStop)
                            {
                                return false;
                            }
                            o365Item.Load(oPSFirstClassProperties);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the retry fails, the method gives up only when
                        // IsConnectionDisconnectedExcpetion reports a lost connection. Any other
                        // failure is dropped silently and building continues.
                        if (IsConnectionDisconnectedExcpetion(ex))
                        {
                            return false;
                        }
                    }
                }
                catch (Microsoft.Exchange.WebServices.Data.ServerBusyException busyEx)
                {
                    // The retry happens only when the server gave a positive back-off. With zero,
                    // the method continues on the unloaded item. As an example, a back-off of 3000
                    // blocks this thread for three seconds and then repeats the full load once.
                    if (busyEx.BackOffMilliseconds > 0)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact : " + busyEx.BackOffMilliseconds, null);
                        Thread.Sleep(busyEx.BackOffMilliseconds);
                        // This retry sits inside the catch block without its own try, so a second
                        // failure goes to the outer catch, which logs it and returns false.
                        o365Item.Load(oPSFirstClassProperties);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact", ex);
                    ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                    // Any other load failure is logged. Only a lost connection stops the method;
                    // otherwise the contact is still built from whatever the item holds.
                    if (IsConnectionDisconnectedExcpetion(ex))
                    {
                        return false;
                    }

                }

                #region Save Generic Properties

                //Saving generic property 
                obj_Con = new ContactItem();
                // A new GUID is made on every call, so fetching the same server contact twice
                // yields two different ContactIDs. The server's own id is stored separately in
                // EntryID further down.
                Guid guid = Guid.NewGuid();
                // The ContactID ties the contact to its reader, mailbox and folder through the IDs
                // carried in folderId, with the GUID as its own part.
                ContactID id = new ContactID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, guid.ToString());
                obj_Con.m_objIPMClassType = IPMClassType.Ipm_Msg_Contact;
                obj_Con.Contact_ID = id;

                #endregion Save Generic Properties



                #region Attachments

                // The attachment list is created only when the item has at least one attachment;
                // otherwise obj_Con.Attachments is left as ContactItem created it.
                if (o365Item.Attachments != null && o365Item.Attachments.Count > 0)
                {

                    obj_Con.Attachments = new ArrayList();
                    foreach (Microsoft.Exchange.WebServices.Data.Attachment attach in o365Item.Attachments)
                    {
                        // Each attachment has its own try, so one that fails is logged and skipped
                        // while the rest are still processed.
                        try
                        {
                            // A stop request breaks out of the loop, leaving later attachments
                            // unread; the check after the loop then returns false.
                            if (m_IsStop)
                            {
                                break;
                            }

                            // Each attachment gets its own fresh GUID and carries the contact's
                            // strContactID as its parent, along with the same reader, mailbox and
                            // folder IDs.
                            AttachmentID id_attach = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, id.strContactID, Guid.NewGuid().ToString());
                            TORTEZA.SysMessagingItems.Attachment attachItem = new TORTEZA.SysMessagingItems.Attachment();
                            if (attachItem != null)
                            {
                                // Metadata is copied from the EWS attachment as it stands;
                                // IsInline is stored as Hidden, and the name is used as both file
                                // name and display name.
                                attachItem.Hidden = attach.IsInline;
                                attachItem.LastModificationTime = attach.LastModifiedTime;
                                attachItem.PathName = attach.ContentLocation;
                                attachItem.FileName = attach.Name;
                                attachItem.DisplayName = attach.Name;
                                attachItem.FileSize = attach.Size;

                                // As an example, "report.pdf" gives ".pdf", while a name with no
                                // dot gives an empty extension, which the next step may replace.
                                attachItem.Extension = Path.GetExtension(attach.Name);

                                try
                                {
                                    // An attachment with no extension whose content type contains
                                    // "message", such as "message/rfc822", is given ".msg". Any
                                    // error in this check is ignored and the extension stays as it
                                    // was.
                                    if (string.IsNullOrEmpty(attachItem.Extension) && !string.IsNullOrEmpty(attach.ContentType) && attach.ContentType.ToLower().Contains("message"))
                                    {
                                        attachItem.Extension = ".msg";
                                    }
                                }
                                catch (Exception)
                                {

                                }

                                // This is null for attachments that are not file attachments, such
                                // as item attachments, and it is passed to saveattachment as is.
                                FileAttachment objFile = attach as FileAttachment;

                                attachItem.Attachment_ID = id_attach;


                                TheradAttachmentData o365AttachDataToSave = new TheradAttachmentData();
                                o365AttachDataToSave.attachmentName = attach.Name;
                                o365AttachDataToSave.tmppath = m_DestinationTempPath;
                                o365AttachDataToSave.objFileAttach = objFile;
                                o365AttachDataToSave.objAttachID = id_attach;
                                o365AttachDataToSave.attachment = attachItem;
                                o365AttachDataToSave.username = p_username;
                                // saveattachment fills this through ref with the path of the
                                // temporary file it wrote under m_DestinationTempPath. The checks
                                // below all test that path.
                                string strfilepath = null;


                                //Save attachment from EWS Attachd to AttachItem
                                saveattachment(attach.Name, m_DestinationTempPath, objFile, id_attach, attachItem, p_username, ref strfilepath);
                                // The bytes are kept in memory only when download parameters, get
                                // parameters and an attachment filter all exist and the filter
                                // does not exclude everything. In every other case, including a
                                // missing filter, the content is dropped.
                                if (!(m_downloadParams == null) && !(m_downloadParams.m_objGetParams == null) && !(m_downloadParams.m_objGetParams.AttachFilter == null) && !m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll)
                                {
                                    if (File.Exists(strfilepath))
                                    {
                                        attachItem.AsArray = File.ReadAllBytes(strfilepath);
                                    }

                                }
                                else
                                {
                                    // Because the content is not kept, the temporary file is
                                    // removed at once, and a failed delete is ignored.
                                    if (File.Exists(strfilepath))
                                    {
                                        //Attachment is Excluded  IN CASE OF ALL Data
                                        try
                                        {
                                            File.Delete(strfilepath);
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                }
                                objFile = null;
                                // The attachment is added with its metadata whether or not its
                                // bytes were kept, so an excluded attachment still shows up by
                                // name and size.
                                obj_Con.Attachments.Add(attachItem);

                                // When the bytes were kept, the temporary file is now deleted as
                                // well. This delete has no inner try, so a failure here is logged
                                // by the per-attachment catch after the attachment was already
                                // added.
                                if (File.Exists(strfilepath))
                                {
                                    File.Delete(strfilepath);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The logged text names a different method than this one; searches of
                            // the error log should look for that text.
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues():: InsideForeach  Attachments :: ", ex);
                            ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                        }
                    }
                }

                #endregion Attachments
                // After the loop, a stop request returns false and drops the partly built contact
                // without raising any event.
                if (m_IsStop)
                {
                    return false;
                }

                // All five extended reads share one try, so a value that is not a string throws on
                // its cast and skips the reads after it. A property that is absent simply leaves
                // its field unset.
                try
                {
                    object objHobbies = null;
                    if (o365Item.TryGetProperty(extPropDefHobbies, out objHobbies))
                    { obj_Con.Hobby = (string)objHobbies; }

                    object objSchool = null;
                    if (o365Item.TryGetProperty(extPropDefSchool, out objSchool))
                    { obj_Con.School = (string)objSchool; }

                    object objLocation = null;
                    if (o365Item.TryGetProperty(extPropDefLocation, out objLocation))
                    { obj_Con.Location = (string)objLocation; }

                    object objPersonalHomePage = null;
                    if (o365Item.TryGetProperty(extPropDefPersonalHomePage, out objPersonalHomePage))
                    { obj_Con.PersonalHomePage = (string)objPersonalHomePage; }

                    object objTitle = null;
                    // Title set here is overwritten later by CompleteName.Title when that is not
                    // null.
                    if (o365Item.TryGetProperty(extPropDefTitle, out objTitle))
                    { obj_Con.Title = (string)objTitle; }
                }
                catch (Exception)
                {

                }

                #region O365 Details

                try
                {
                    // From here on, each property read has its own try, because reading a property
                    // that was not loaded can throw. Each failure leaves just that field at its
                    // earlier value.
                    if (o365Item.GivenName != null)
                    { obj_Con.FirstName = o365Item.GivenName; }
                }
                catch
                {
                }
                try
                {
                    // CompleteName.MiddleName, read next, overwrites this value when present, so
                    // the CompleteName block takes priority.
                    if (o365Item.MiddleName != null)
                    { obj_Con.MiddleName = o365Item.MiddleName; }
                }
                catch
                {
                }
                try
                {
                    if (o365Item.AssistantName != null)
                    { obj_Con.AssistantName = o365Item.AssistantName; }
                }
                catch
                {
                }
                try
                {
                    if (o365Item.CompanyName != null)
                    { obj_Con.CompanyName = o365Item.CompanyName; }
                }
                catch
                {
                }
                try
                {
                    // This block runs after the single-name reads and overwrites FullName,
                    // MiddleName, Title and the other name parts only with non-null values. A
                    // missing part therefore keeps what was set earlier.
                    if (o365Item.CompleteName != null)
                    {
                        CompleteName completeName = o365Item.CompleteName;
                        if (completeName.FullName != null)
                        {
                            obj_Con.FullName = completeName.FullName;
                        }
                        if (completeName.Initials != null)
                        {
                            obj_Con.Initials = completeName.Initials;
                        }
                        if (completeName.MiddleName != null)
                        {
                            obj_Con.MiddleName = completeName.MiddleName;
                        }
                        if (completeName.NickName != null)
                        {
                            obj_Con.NickName = completeName.NickName;
                        }
                        if (completeName.Suffix != null)
                        {
                            obj_Con.Suffix = completeName.Suffix;
                        }
                        if (completeName.Surname != null)
                        {
                            obj_Con.LastName = completeName.Surname;
                        }
                        if (completeName.Title != null)
                        {
                            obj_Con.Title = completeName.Title;
                        }
                        if (completeName.YomiGivenName != null)
                        {
                            obj_Con.YomiFirstName = completeName.YomiGivenName;
                        }
                        if (completeName.YomiSurname != null)
                        {
                            obj_Con.YomiLastName = completeName.YomiSurname;
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    // Business, home and other addresses are each copied only when the dictionary
                    // holds that key with a non-null entry. Street, city, state, postal code and
                    // country are taken from the same entry together.
                    if (o365Item.PhysicalAddresses != null)
                    {

                        PhysicalAddressEntry physicalAddressEntry = null;
                        PhysicalAddressDictionary physicalAddresses = o365Item.PhysicalAddresses;
                        if (physicalAddresses.Contains(PhysicalAddressKey.Business) && (physicalAddresses[PhysicalAddressKey.Business] != null))
                        {
                            physicalAddressEntry = physicalAddresses[PhysicalAddressKey.Business];
                            obj_Con.BusinessAddressCity = physicalAddressEntry.City;
                            obj_Con.BusinessAddressCountry = physicalAddressEntry.CountryOrRegion;
                            obj_Con.BusinessAddressPostalCode = physicalAddressEntry.PostalCode;
                            obj_Con.BusinessAddressState = physicalAddressEntry.State;
                            obj_Con.BusinessAddressStreet = physicalAddressEntry.Street;

                        }
                        physicalAddressEntry = null;
                        if (physicalAddresses.Contains(PhysicalAddressKey.Home) && (physicalAddresses[PhysicalAddressKey.Home] != null))
                        {
                            physicalAddressEntry = physicalAddresses[PhysicalAddressKey.Home];

                            obj_Con.HomeAddressCity = physicalAddressEntry.City;
                            obj_Con.HomeAddressCountry = physicalAddressEntry.CountryOrRegion;
                            obj_Con.HomeAddressPostalCode = physicalAddressEntry.PostalCode;
                            obj_Con.HomeAddressState = physicalAddressEntry.State;
                            obj_Con.HomeAddressStreet = physicalAddressEntry.Street;

                        }

                        physicalAddressEntry = null;
                        if (physicalAddresses.Contains(PhysicalAddressKey.Other) && (physicalAddresses[PhysicalAddressKey.Other] != null))
                        {
                            physicalAddressEntry = physicalAddresses[PhysicalAddressKey.Other];
                            obj_Con.OtherAddressCity = physicalAddressEntry.City;
                            obj_Con.OtherAddressCountry = physicalAddressEntry.CountryOrRegion;
                            obj_Con.OtherAddressPostalCode = physicalAddressEntry.PostalCode;
                            obj_Con.OtherAddressState = physicalAddressEntry.State;
                            obj_Con.OtherAddressStreet = physicalAddressEntry.Street;
                        }
                        physicalAddressEntry = null;
                    }
                }
                catch
                {
                }
                try
                {
                    if (o365Item.EmailAddresses != null)
                    {
                        #region email 1
                        // The three email slots are handled the same way: address, mailbox type,
                        // display name and entry ID. A slot is skipped unless the dictionary
                        // contains its key and holds a non-null entry.
                        EmailAddressDictionary oEAD = o365Item.EmailAddresses;
                        if (oEAD.Contains(EmailAddressKey.EmailAddress1) && (oEAD[EmailAddressKey.EmailAddress1]) != null)
                        {
                            if (oEAD[EmailAddressKey.EmailAddress1].Address != null)
                                obj_Con.Email1Address = oEAD[EmailAddressKey.EmailAddress1].Address;
                            // MailboxType is a nullable enum, so its name, such as "Mailbox", is
                            // stored as the address type only when it has a value.
                            if (oEAD[EmailAddressKey.EmailAddress1].MailboxType != null)
                            {
                                object addType = oEAD[EmailAddressKey.EmailAddress1].MailboxType;
                                if (addType != null)
                                {
                                    obj_Con.Email1AddressType = oEAD[EmailAddressKey.EmailAddress1].MailboxType.Value.ToString();
                                }
                            }
                            // The display name is assigned even when null, unlike the address and
                            // entry ID.
                            obj_Con.Email1DisplayName = oEAD[EmailAddressKey.EmailAddress1].Name;
                            if (oEAD[EmailAddressKey.EmailAddress1].Id != null)
                                obj_Con.Email1EntryID = oEAD[EmailAddressKey.EmailAddress1].Id.UniqueId;

                        }
                        #endregion email 1


                        #region email 2
                        if (oEAD.Contains(EmailAddressKey.EmailAddress2) && (oEAD[EmailAddressKey.EmailAddress2]) != null)
                        {
                            if (oEAD[EmailAddressKey.EmailAddress2].Address != null)
                                obj_Con.Email2Address = oEAD[EmailAddressKey.EmailAddress2].Address;
                            if (oEAD[EmailAddressKey.EmailAddress2].MailboxType != null)
                            {
                                object addType = oEAD[EmailAddressKey.EmailAddress2].MailboxType;
                                if (addType != null)
                                {
                                    obj_Con.Email2AddressType = oEAD[EmailAddressKey.EmailAddress2].MailboxType.Value.ToString();
                                }
                            }
                            obj_Con.Email2DisplayName = oEAD[EmailAddressKey.EmailAddress2].Name;
                            if (oEAD[EmailAddressKey.EmailAddress2].Id != null)
                                obj_Con.Email2EntryID = oEAD[EmailAddressKey.EmailAddress2].Id.UniqueId;
                        }
                        #endregion email 2

                        #region email 3
                        if (oEAD.Contains(EmailAddressKey.EmailAddress3) && (oEAD[EmailAddressKey.EmailAddress3]) != null)
                        {
                            if (oEAD[EmailAddressKey.EmailAddress3].Address != null)
                                obj_Con.Email3Address = oEAD[EmailAddressKey.EmailAddress3].Address;
                            if (oEAD[EmailAddressKey.EmailAddress3].MailboxType != null)
                            {
                                object addType = oEAD[EmailAddressKey.EmailAddress3].MailboxType;
                                if (addType != null)
                                {
                                    obj_Con.Email3AddressType = oEAD[EmailAddressKey.EmailAddress3].MailboxType.Value.ToString();
                                }
                            }
                            obj_Con.Email3DisplayName = oEAD[EmailAddressKey.EmailAddress3].Name;
                            if (oEAD[EmailAddressKey.EmailAddress3].Id != null)
                                obj_Con.Email3EntryID = oEAD[EmailAddressKey.EmailAddress3].Id.UniqueId;
                        }
                        #endregion email3
                    }
                }
                catch
                {
                }
                try
                {
                    // Each company is appended with a trailing comma, starting from whatever
                    // Companies already holds. Starting from null, "A" and "B" give "A,B,". The
                    // trailing comma is not trimmed.
                    if (o365Item.Companies != null)
                    {
                        foreach (var company in o365Item.Companies)
                        {
                            try
                            {
                                obj_Con.Companies = obj_Con.Companies + company + ",";
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    // Children are joined the same way as companies. For example, "Ann" and "Bob"
                    // give "Ann,Bob," with a trailing comma.
                    if (o365Item.Children != null)
                    {
                        foreach (var children in o365Item.Children)
                        {
                            try
                            {
                                obj_Con.Children = obj_Con.Children + children + ",";
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    // The three IM slots are read in separate tries, so a slot that cannot be read
                    // leaves the value built so far untouched.
                    obj_Con.IMAddress = o365Item.ImAddresses[ImAddressKey.ImAddress1];
                }
                catch
                {
                }
                // Each later slot is joined with a comma. If the first slot failed, IMAddress was
                // null, so the result starts with ",". For example, with slots 2 and 3 holding "b"
                // and "c", the value becomes ",b,c".
                try { obj_Con.IMAddress = obj_Con.IMAddress + "," + o365Item.ImAddresses[ImAddressKey.ImAddress2]; } catch { }
                try { obj_Con.IMAddress = obj_Con.IMAddress + "," + o365Item.ImAddresses[ImAddressKey.ImAddress3]; } catch { }
                // Leading and trailing commas are trimmed. ",b,c" becomes "b,c", and "a,," from
                // two empty slots becomes "a". Commas inside the value remain.
                try { obj_Con.IMAddress = obj_Con.IMAddress.Trim(','); } catch { }
                // Simple one-line copies, each in its own try, so a property that cannot be read
                // leaves only that field unset. Alias is stored as NetMeetingAlias and SpouseName
                // as Spouse.
                try { obj_Con.FileAs = o365Item.FileAs; } catch { }
                try { obj_Con.Profession = o365Item.Profession; } catch { }
                try { obj_Con.Spouse = o365Item.SpouseName; } catch { }
                try { obj_Con.NetMeetingAlias = o365Item.Alias; } catch { }
                try { obj_Con.JobTitle = o365Item.JobTitle; } catch { }
                try { obj_Con.Department = o365Item.Department; } catch { }
                try { obj_Con.OfficeLocation = o365Item.OfficeLocation; } catch { }
                try { obj_Con.BusinessHomePage = o365Item.BusinessHomePage; } catch { }
                try
                {

                    // The body type name is compared in upper case, so an HTML body goes to
                    // HTMLBody with leading whitespace trimmed. Any other type, such as text, goes
                    // to Body untrimmed. With no body, neither field is set.
                    if (o365Item.Body != null && (o365Item.Body.BodyType).ToString().ToUpper() == "HTML")
                    {
                        if (o365Item.Body != null)
                        {
                            obj_Con.HTMLBody = (o365Item.Body).ToString().TrimStart();
                        }
                    }
                    else
                    {

                        if (o365Item.Body != null)
                        {
                            obj_Con.Body = o365Item.Body.Text;
                        }
                    }

                }
                catch (Exception)
                {

                }
                try
                {
                    // Importance is mapped to an integer scale: Low gives 0, Normal gives 1, High
                    // gives 2. Any other value leaves the field unset.
                    switch (o365Item.Importance)
                    {
                        case Importance.High:
                            obj_Con.Importance = 2;
                            break;
                        case Importance.Low:
                            obj_Con.Importance = 0;
                            break;
                        case Importance.Normal:
                            obj_Con.Importance = 1;
                            break;

                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    if (o365Item.Categories != null && o365Item.Categories.Count > 0)
                    {
                        string userCategories = null;

                        foreach (string category in o365Item.Categories)
                        {
                            // Categories are joined with ';', as the writer splits them. For
                            // example, "Red" and "Blue" become "Red;Blue".
                            userCategories = (userCategories == null) ? category : userCategories + ";" + category;
                        }
                        // An empty result leaves Categories unset.
                        if (!string.IsNullOrEmpty(userCategories))
                        {
                            obj_Con.Categories = userCategories;
                        }
                        userCategories = null;
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    // The conversation ID is stored in its string form in the ConversationIndex
                    // field.
                    if (o365Item.ConversationId != null)
                    {
                        obj_Con.ConversationIndex = o365Item.ConversationId.ToString(); ;
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    // DateTime.MinValue and DateTime.MaxValue are treated as "no value" here and
                    // for the later dates, so those two extremes leave the target field unset.
                    if (o365Item.DateTimeCreated != DateTime.MaxValue && o365Item.DateTimeCreated != DateTime.MinValue)
                    {
                        obj_Con.CreationTime = o365Item.DateTimeCreated;

                    }

                }
                catch (Exception)
                {
                }
                try
                {
                    if (o365Item.DateTimeReceived != DateTime.MinValue && o365Item.DateTimeReceived != DateTime.MaxValue)
                    {
                        obj_Con.ReceivedTime = o365Item.DateTimeReceived;

                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    if (o365Item.DateTimeSent != DateTime.MaxValue && o365Item.DateTimeSent != DateTime.MinValue)
                    {
                        obj_Con.SentOn = o365Item.DateTimeSent;

                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // EntryID keeps the server's own item id, which is the only link from this
                    // ContactItem back to the Exchange item.
                    if (o365Item.Id != null)
                    {
                        obj_Con.EntryID = o365Item.Id.ToString();
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    if (o365Item.IsDirty)
                    {
                        obj_Con.IsDeleted = o365Item.IsDirty;
                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    if (o365Item.LastModifiedTime != DateTime.MinValue && o365Item.LastModifiedTime != DateTime.MaxValue)
                    {
                        obj_Con.LastModificationTime = o365Item.LastModifiedTime;
                    }
                }
                catch
                {
                }
                try
                {
                    // Size is copied as reported by the server, and the folder path comes from the
                    // caller unchanged.
                    obj_Con.Size = o365Item.Size;
                }
                catch
                {
                }
                try
                {
                    obj_Con.FoldePath = p_FolderPath;
                }
                catch
                {
                }
                try
                {
                    // A reminder time is stored only when it is neither of the two DateTime
                    // extremes.
                    if (o365Item.ReminderDueBy != DateTime.MinValue && o365Item.ReminderDueBy != DateTime.MaxValue)
                    {
                        obj_Con.ReminderTime = o365Item.ReminderDueBy;
                    }
                }
                catch
                {
                }
                try
                {
                    //Addint birthday info
                    if (o365Item.Birthday != null && o365Item.Birthday != DateTime.MaxValue && o365Item.Birthday != DateTime.MinValue)
                    {
                        obj_Con.Birthday = o365Item.Birthday;
                    }
                }
                catch
                {
                }
                try
                {
                    // WeddingAnniversary is nullable, so null is checked before the two extremes,
                    // and then the value is unwrapped into a DateTime.
                    if (o365Item.WeddingAnniversary != null && o365Item.WeddingAnniversary != DateTime.MaxValue && o365Item.WeddingAnniversary != DateTime.MinValue)
                    {
                        obj_Con.Anniversary = (DateTime)o365Item.WeddingAnniversary;
                    }
                }
                catch
                {
                }

                // Every phone number slot is copied only when the dictionary contains its key and
                // the value is non-null. All slots share one try, so a failure on one skips the
                // slots after it.
                PhoneNumberDictionary phoneNumbers = null;
                try
                {


                    if (null != o365Item.PhoneNumbers)
                    {
                        phoneNumbers = o365Item.PhoneNumbers;
                    }


                    if (phoneNumbers != null)
                    {
                        if (phoneNumbers.Contains(PhoneNumberKey.AssistantPhone) && phoneNumbers[PhoneNumberKey.AssistantPhone] != null)
                        {
                            obj_Con.AssistantTelephoneNumber = phoneNumbers[PhoneNumberKey.AssistantPhone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.BusinessFax) && phoneNumbers[PhoneNumberKey.BusinessFax] != null)
                        {
                            obj_Con.BusinessFaxNumber = phoneNumbers[PhoneNumberKey.BusinessFax];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.BusinessPhone) && phoneNumbers[PhoneNumberKey.BusinessPhone] != null)
                        {
                            obj_Con.BusinessTelephoneNumber = phoneNumbers[PhoneNumberKey.BusinessPhone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.BusinessPhone2) && phoneNumbers[PhoneNumberKey.BusinessPhone2] != null)
                        {
                            obj_Con.Business2TelephoneNumber = phoneNumbers[PhoneNumberKey.BusinessPhone2];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.Callback) && phoneNumbers[PhoneNumberKey.Callback] != null)
                        {
                            obj_Con.CallbackTelephoneNumber = phoneNumbers[PhoneNumberKey.Callback];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.CarPhone) && phoneNumbers[PhoneNumberKey.CarPhone] != null)
                        {
                            obj_Con.CarTelephoneNumber = phoneNumbers[PhoneNumberKey.CarPhone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.CompanyMainPhone) && phoneNumbers[PhoneNumberKey.CompanyMainPhone] != null)
                        {
                            obj_Con.CompanyMainTelephoneNumber = phoneNumbers[PhoneNumberKey.CompanyMainPhone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.HomeFax) && phoneNumbers[PhoneNumberKey.HomeFax] != null)
                        {
                            obj_Con.HomeFaxNumber = phoneNumbers[PhoneNumberKey.HomeFax];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.HomePhone) && phoneNumbers[PhoneNumberKey.HomePhone] != null)
                        {
                            obj_Con.HomeTelephoneNumber = phoneNumbers[PhoneNumberKey.HomePhone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.HomePhone2) && phoneNumbers[PhoneNumberKey.HomePhone2] != null)
                        {
                            obj_Con.Home2TelephoneNumber = phoneNumbers[PhoneNumberKey.HomePhone2];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.Isdn) && phoneNumbers[PhoneNumberKey.Isdn] != null)
                        {
                            obj_Con.ISDNNumber = phoneNumbers[PhoneNumberKey.Isdn];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.MobilePhone) && phoneNumbers[PhoneNumberKey.MobilePhone] != null)
                        {
                            obj_Con.MobileTelephoneNumber = phoneNumbers[PhoneNumberKey.MobilePhone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.OtherFax) && phoneNumbers[PhoneNumberKey.OtherFax] != null)
                        {
                            obj_Con.OtherFaxNumber = phoneNumbers[PhoneNumberKey.OtherFax];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.OtherTelephone) && phoneNumbers[PhoneNumberKey.OtherTelephone] != null)
                        {
                            obj_Con.OtherTelephoneNumber = phoneNumbers[PhoneNumberKey.OtherTelephone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.Pager) && phoneNumbers[PhoneNumberKey.Pager] != null)
                        {
                            obj_Con.PagerNumber = phoneNumbers[PhoneNumberKey.Pager];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.PrimaryPhone) && phoneNumbers[PhoneNumberKey.PrimaryPhone] != null)
                        {
                            obj_Con.PrimaryTelephoneNumber = phoneNumbers[PhoneNumberKey.PrimaryPhone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.RadioPhone) && phoneNumbers[PhoneNumberKey.RadioPhone] != null)
                        {
                            obj_Con.RadioTelephoneNumber = phoneNumbers[PhoneNumberKey.RadioPhone];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.Telex) && phoneNumbers[PhoneNumberKey.Telex] != null)
                        {
                            obj_Con.TelexNumber = phoneNumbers[PhoneNumberKey.Telex];
                        }

                        if (phoneNumbers.Contains(PhoneNumberKey.TtyTddPhone) && phoneNumbers[PhoneNumberKey.TtyTddPhone] != null)
                        {
                            obj_Con.TTYTDDTelephoneNumber = phoneNumbers[PhoneNumberKey.TtyTddPhone];
                        }


                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    // Mileage and Manager are copied only when non-null, each in its own try;
                    // Manager is stored as ManagerName.
                    if (o365Item.Mileage != null)
                    {
                        obj_Con.Mileage = o365Item.Mileage;
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    if (o365Item.Manager != null)
                    {
                        obj_Con.ManagerName = o365Item.Manager;
                    }
                }
                catch (Exception)
                {

                }

                // The contact-found event receives the finished contact first. Then the status
                // event reports success together with the server item's unique id.
                if (obj_Con != null)
                {
                    f_objDownloadMail_eveContactfound(obj_Con);

                    blnretval = true;
                    // If this status event throws, blnretval is already true, so the outer catch
                    // logs the error and the method still returns true.
                    _eventO365ItemStatus(blnretval, o365Item.Id.UniqueId.ToString());
                }

                #endregion O365 Details

            }
            catch (Exception ex)
            {
                // Anything that escapes the inner handlers ends up here, for example an invalid
                // cast, a failed busy retry or a failed attachment setup. It is logged, and the
                // method returns false unless success was already recorded.
                ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact()::", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            // True only when the end of the build was reached and the contact-found event was
            // raised.
            return blnretval;
        }


        #endregion
    }
}
