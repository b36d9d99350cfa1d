// Stand-in for the EWS Managed API's Item and EmailMessage with their parts (ids, body, MIME
// content, addresses, headers, flags, attachments) in Microsoft.Exchange.WebServices.Data, and for
// the Exchange Online mailbox that keeps them; not the published library. Written from this
// project's callers. An item is a property bag that MailStore keeps whole; MIME goes through MimeKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum Importance
    {
        Low,
        Normal,
        High
    }

    public enum Sensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential
    }

    public enum BodyType
    {
        HTML,
        Text
    }

    /// <summary>Follow-up flag states, with MAPI's numbers (1 complete, 2 flagged).</summary>
    public enum ItemFlagStatus
    {
        NotFlagged = 0,
        Complete = 1,
        Flagged = 2
    }

    public enum MailboxType
    {
        Mailbox,
        OneOff
    }

    public enum ConflictResolutionMode
    {
        AutoResolve,
        AlwaysOverwrite
    }

    /// <summary>
    /// An item of a mailbox folder. Its properties live in a bag that the store keeps whole; a
    /// property never set reads as null (or its type's default).
    /// </summary>
    public class Item
    {
        internal readonly ExchangeService m_service;
        internal Dictionary<string, object> m_bag = new Dictionary<string, object>();
        private string m_mailbox;
        private bool m_dirty;

        internal Item(ExchangeService p_service)
        {
            m_service = p_service;
            m_bag["Categories"] = new StringList();
            m_bag["Attachments"] = new AttachmentCollection();
            m_bag["Flag"] = new Flag();
        }

        /// <summary>Makes the item object of the right kind for a bag read from the store.</summary>
        internal static Item FromBag(ExchangeService p_service, string p_mailbox, Dictionary<string, object> p_bag)
        {
            Item l_item;
            switch ((string)p_bag["$type"])
            {
                case "EmailMessage": l_item = new EmailMessage(p_service); break;
                case "Contact": l_item = new Contact(p_service); break;
                case "ContactGroup": l_item = new ContactGroup(p_service); break;
                case "Appointment": l_item = new Appointment(p_service); break;
                case "Task": l_item = new Task(p_service); break;
                default: l_item = new Item(p_service); break;
            }
            l_item.m_bag = p_bag;
            l_item.m_mailbox = p_mailbox;
            return l_item;
        }

        #region Property bag

        /// <summary>
        /// A property that was never set reads as null or as its type's default. The library
        /// instead throws ServiceObjectPropertyException when a property that wasn't loaded is
        /// read.
        /// </summary>
        internal T Get<T>(string p_name)
        {
            object l_value;
            return m_bag.TryGetValue(p_name, out l_value) && l_value != null ? (T)l_value : default(T);
        }

        internal void Set(string p_name, object p_value)
        {
            m_bag[p_name] = p_value;
            m_dirty = true;
        }

        internal bool Has(string p_name)
        {
            object l_value;
            return m_bag.TryGetValue(p_name, out l_value) && l_value != null;
        }

        /// <summary>What a search filter compares for this item.</summary>
        internal object FilterValue(PropertyDefinitionBase p_property)
        {
            object l_value;
            m_bag.TryGetValue(p_property.m_name == "Id" ? "$id" : p_property.m_name, out l_value);
            return l_value;
        }

        /// <summary>The mailbox the item belongs to (its owner's address).</summary>
        internal string Mailbox
        {
            get { return m_mailbox; }
        }

        #endregion

        #region Saving and loading

        /// <summary>Makes the item in a folder of the service's mailbox.</summary>
        public void Save(FolderId parentFolderId)
        {
            if (Has("$id"))
            {
                throw new ServiceLocalException("This operation can't be performed because this service object already has an ID.");
            }
            m_mailbox = m_service.OpenMailbox();
            m_bag["$type"] = GetType().Name;
            m_bag["$id"] = MailStore.NewId();
            m_bag["$order"] = MailStore.NextOrder();
            m_bag["$folder"] = parentFolderId.UniqueId;
            m_bag["DateTimeCreated"] = DateTime.Now;
            Write();
        }

        /// <summary>Writes the changed item back to its folder.</summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            if (!Has("$id"))
            {
                throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            }
            m_mailbox = m_service.OpenMailbox();
            // The conflict resolution mode is ignored, and the whole bag overwrites the stored
            // item. The library passes the mode to the server, which resolves conflicts by it.
            Write();
        }

        private void Write()
        {
            OnSaving();
            if (!Has("DateTimeReceived"))
            {
                m_bag["DateTimeReceived"] = m_bag["DateTimeCreated"];
            }
            m_bag["LastModifiedTime"] = DateTime.Now;
            MimeContent l_mime = Get<MimeContent>("MimeContent");
            MessageBody l_body = Body;
            // Size is worked out here, not taken from a server, as MIME bytes plus body characters
            // plus attachment sizes. A 1000-byte MIME, a 200-character body and one 300-byte
            // attachment give 1500.
            m_bag["Size"] = (l_mime != null ? l_mime.Content.Length : 0) + (l_body != null && l_body.Text != null ? l_body.Text.Length : 0)
                + Attachments.Sum(a => a.Size);
            MailStore.WriteItem(m_mailbox, (string)m_bag["$folder"], (string)m_bag["$id"], m_bag);
            m_dirty = false;
        }

        /// <summary>Fills what the server derives from the other properties, before the item is written.</summary>
        internal virtual void OnSaving()
        {
        }

        /// <summary>Reads the item again from the store.</summary>
        public void Load()
        {
            if (!Has("$id"))
            {
                throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            }
            m_mailbox = m_service.OpenMailbox();
            Dictionary<string, object> l_bag = MailStore.ReadItem(m_mailbox, (string)m_bag["$folder"], (string)m_bag["$id"]);
            if (l_bag == null)
            {
                throw new ServiceRemoteException("The specified object was not found in the store.");
            }
            m_bag = l_bag;
            m_dirty = false;
        }

        /// <summary>Reads the item again from the store (the store keeps every property, so the set asks for nothing less).</summary>
        public void Load(PropertySet propertySet)
        {
            Load();
        }

        /// <summary>Gives a property's value when the item has one.</summary>
        public bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            propertyValue = FilterValue(propertyDefinition);
            return propertyValue != null;
        }

        /// <summary>Sets a MAPI property; SystemTime and Integer values given as text are converted.</summary>
        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            string l_text = value as string;
            if (l_text != null && extendedPropertyDefinition.MapiType == MapiPropertyType.SystemTime)
            {
                value = DateTime.Parse(l_text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind).ToLocalTime();
            }
            else if (l_text != null && extendedPropertyDefinition.MapiType == MapiPropertyType.Integer)
            {
                value = int.Parse(l_text);
            }
            Set(extendedPropertyDefinition.m_name, value);
        }

        public bool IsDirty
        {
            get { return m_dirty; }
        }

        #endregion

        #region Properties

        public ItemId Id
        {
            get { return Has("$id") ? new ItemId((string)m_bag["$id"]) : null; }
        }

        public FolderId ParentFolderId
        {
            get { return Has("$folder") ? new FolderId((string)m_bag["$folder"]) : null; }
        }

        public string Subject
        {
            get { return Get<string>("Subject"); }
            set { Set("Subject", value); }
        }

        public MessageBody Body
        {
            get { return Get<MessageBody>("Body"); }
            set { Set("Body", value); }
        }

        public virtual MimeContent MimeContent
        {
            get { return Get<MimeContent>("MimeContent"); }
            set { Set("MimeContent", value); }
        }

        public StringList Categories
        {
            get { return Get<StringList>("Categories"); }
        }

        public Importance Importance
        {
            get { return Has("Importance") ? Get<Importance>("Importance") : Importance.Normal; }
            set { Set("Importance", value); }
        }

        public Sensitivity Sensitivity
        {
            get { return Get<Sensitivity>("Sensitivity"); }
            set { Set("Sensitivity", value); }
        }

        public int Size
        {
            get { return Get<int>("Size"); }
        }

        public string ItemClass
        {
            get { return Get<string>("ItemClass"); }
        }

        public bool HasAttachments
        {
            get { return Attachments.Count > 0; }
        }

        public string DisplayTo
        {
            get { return Get<string>("DisplayTo"); }
        }

        public string DisplayCc
        {
            get { return Get<string>("DisplayCc"); }
        }

        public string InReplyTo
        {
            get { return Get<string>("InReplyTo"); }
        }

        public DateTime DateTimeCreated
        {
            get { return Get<DateTime>("DateTimeCreated"); }
        }

        public DateTime DateTimeReceived
        {
            get { return Get<DateTime>("DateTimeReceived"); }
        }

        public DateTime DateTimeSent
        {
            get { return Get<DateTime>("DateTimeSent"); }
        }

        public DateTime LastModifiedTime
        {
            get { return Get<DateTime>("LastModifiedTime"); }
        }

        public DateTime ReminderDueBy
        {
            get { return Get<DateTime>("ReminderDueBy"); }
            set { Set("ReminderDueBy", value); }
        }

        public bool IsReminderSet
        {
            get { return Get<bool>("IsReminderSet"); }
            set { Set("IsReminderSet", value); }
        }

        public int ReminderMinutesBeforeStart
        {
            get { return Get<int>("ReminderMinutesBeforeStart"); }
            set { Set("ReminderMinutesBeforeStart", value); }
        }

        public ConversationId ConversationId
        {
            get { return Get<ConversationId>("ConversationId"); }
        }

        public Flag Flag
        {
            get { return Get<Flag>("Flag"); }
            set { Set("Flag", value); }
        }

        public InternetMessageHeaderCollection InternetMessageHeaders
        {
            get { return Get<InternetMessageHeaderCollection>("InternetMessageHeaders"); }
        }

        public AttachmentCollection Attachments
        {
            get { return Get<AttachmentCollection>("Attachments"); }
        }

        #endregion
    }

    /// <summary>A mail message. Saved with MimeContent, it takes its other properties from the MIME.</summary>
    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service)
        {
            m_bag["ToRecipients"] = new EmailAddressCollection();
            m_bag["CcRecipients"] = new EmailAddressCollection();
            m_bag["BccRecipients"] = new EmailAddressCollection();
            m_bag["InternetMessageHeaders"] = new InternetMessageHeaderCollection();
        }

        public EmailAddress From
        {
            get { return Get<EmailAddress>("From"); }
            set { Set("From", value); }
        }

        public EmailAddress Sender
        {
            get { return Get<EmailAddress>("Sender"); }
            set { Set("Sender", value); }
        }

        public EmailAddressCollection ToRecipients
        {
            get { return Get<EmailAddressCollection>("ToRecipients"); }
        }

        public EmailAddressCollection CcRecipients
        {
            get { return Get<EmailAddressCollection>("CcRecipients"); }
        }

        public EmailAddressCollection BccRecipients
        {
            get { return Get<EmailAddressCollection>("BccRecipients"); }
        }

        public bool IsRead
        {
            get { return Get<bool>("IsRead"); }
            set { Set("IsRead", value); }
        }

        /// <summary>The kept MIME, or for a message made without it, MIME built from its properties.</summary>
        public override MimeContent MimeContent
        {
            // When no MIME is kept, a saved message gets MIME built from its properties on each
            // read. The library gives MimeContent only after that property has been loaded.
            get { return base.MimeContent ?? (Has("$id") ? new MimeContent("UTF-8", BuildMime()) : null); }
            set { base.MimeContent = value; }
        }

        internal override void OnSaving()
        {
            MimeContent l_mime = Get<MimeContent>("MimeContent");
            if (l_mime != null && !Has("$mimeRead"))
            {
                ReadMime(MimeMessage.Load(new MemoryStream(l_mime.Content)));
                m_bag["$mimeRead"] = true;
            }
            if (!Has("ItemClass"))
            {
                m_bag["ItemClass"] = "IPM.Note";
            }
            if (From == null && Sender != null)
            {
                From = Sender;
            }
            m_bag["DisplayTo"] = string.Join("; ", ToRecipients.Select(a => a.Name ?? a.Address));
            m_bag["DisplayCc"] = string.Join("; ", CcRecipients.Select(a => a.Name ?? a.Address));
            // The library takes the conversation id from the server. Here it is an MD5 hash of the
            // subject after leading Re:, Fw: and Fwd: prefixes are stripped and case is folded, so
            // "RE: Fw: Hello" and "hello" get the same id.
            string l_topic = Regex.Replace(Subject ?? "", @"^\s*((re|fw|fwd)\s*:\s*)*", "", RegexOptions.IgnoreCase).ToLowerInvariant();
            using (MD5 l_md5 = MD5.Create())
            {
                m_bag["ConversationId"] = new ConversationId(Convert.ToBase64String(l_md5.ComputeHash(Encoding.UTF8.GetBytes(l_topic))));
            }
        }

        /// <summary>Fills the properties not set yet from a MIME message.</summary>
        private void ReadMime(MimeMessage p_message)
        {
            if (!Has("Subject")) m_bag["Subject"] = p_message.Subject;
            MailboxAddress l_from = p_message.From.Mailboxes.FirstOrDefault();
            if (!Has("From") && l_from != null) m_bag["From"] = new EmailAddress(l_from.Name, l_from.Address);
            MailboxAddress l_sender = p_message.Sender ?? l_from;
            if (!Has("Sender") && l_sender != null) m_bag["Sender"] = new EmailAddress(l_sender.Name, l_sender.Address);
            AddRecipients(ToRecipients, p_message.To);
            AddRecipients(CcRecipients, p_message.Cc);
            AddRecipients(BccRecipients, p_message.Bcc);
            if (!Has("DateTimeSent") && p_message.Date != DateTimeOffset.MinValue) m_bag["DateTimeSent"] = p_message.Date.LocalDateTime;
            if (!Has("DateTimeReceived") && Has("DateTimeSent")) m_bag["DateTimeReceived"] = m_bag["DateTimeSent"];
            if (!Has("Body") && p_message.HtmlBody != null) m_bag["Body"] = new MessageBody(BodyType.HTML, p_message.HtmlBody);
            if (!Has("Body") && p_message.TextBody != null) m_bag["Body"] = new MessageBody(BodyType.Text, p_message.TextBody);
            if (!Has("InReplyTo")) m_bag["InReplyTo"] = p_message.InReplyTo;
            if (!Has("Importance")) m_bag["Importance"] = (Importance)(int)p_message.Importance;
            foreach (Header l_header in p_message.Headers)
            {
                InternetMessageHeaders.m_items.Add(new InternetMessageHeader(l_header.Field, l_header.Value));
            }
            if (Attachments.Count == 0)
            {
                foreach (MimeEntity l_entity in p_message.Attachments)
                {
                    using (MemoryStream l_content = new MemoryStream())
                    {
                        MimePart l_part = l_entity as MimePart;
                        if (l_part != null)
                        {
                            l_part.Content.DecodeTo(l_content);
                        }
                        else
                        {
                            ((MessagePart)l_entity).Message.WriteTo(l_content);
                        }
                        string l_name = l_entity.ContentDisposition?.FileName ?? l_entity.ContentType.Name ?? "attachment";
                        FileAttachment l_attachment = Attachments.AddFileAttachment(l_name, l_content.ToArray());
                        l_attachment.ContentType = l_entity.ContentType.MimeType;
                        l_attachment.ContentLocation = l_entity.ContentLocation?.ToString();
                    }
                }
            }
        }

        private static void AddRecipients(EmailAddressCollection p_to, InternetAddressList p_from)
        {
            if (p_to.Count == 0)
            {
                foreach (MailboxAddress l_address in p_from.Mailboxes)
                {
                    p_to.Add(new EmailAddress(l_address.Name, l_address.Address));
                }
            }
        }

        /// <summary>MIME built from the message's properties.</summary>
        private byte[] BuildMime()
        {
            MimeMessage l_message = new MimeMessage();
            AddAddresses(l_message.From, From == null ? new EmailAddress[0] : new[] { From });
            AddAddresses(l_message.To, ToRecipients);
            AddAddresses(l_message.Cc, CcRecipients);
            AddAddresses(l_message.Bcc, BccRecipients);
            l_message.Subject = Subject ?? "";
            l_message.Date = DateTimeSent != DateTime.MinValue ? DateTimeSent : DateTimeReceived;
            l_message.Importance = (MessageImportance)(int)Importance;
            BodyBuilder l_builder = new BodyBuilder();
            if (Body != null && Body.BodyType == BodyType.HTML)
            {
                l_builder.HtmlBody = Body.Text;
            }
            else
            {
                l_builder.TextBody = Body == null ? "" : Body.Text;
            }
            foreach (FileAttachment l_attachment in Attachments.OfType<FileAttachment>())
            {
                l_builder.Attachments.Add(l_attachment.Name, l_attachment.m_content);
            }
            l_message.Body = l_builder.ToMessageBody();
            using (MemoryStream l_stream = new MemoryStream())
            {
                l_message.WriteTo(l_stream);
                return l_stream.ToArray();
            }
        }

        private static void AddAddresses(InternetAddressList p_list, IEnumerable<EmailAddress> p_addresses)
        {
            foreach (EmailAddress l_address in p_addresses)
            {
                MailboxAddress l_mailbox;
                if (!string.IsNullOrEmpty(l_address.Address) && MailboxAddress.TryParse(l_address.Address, out l_mailbox))
                {
                    l_mailbox.Name = l_address.Name;
                    p_list.Add(l_mailbox);
                }
            }
        }
    }

    /// <summary>The id of an item; ToString gives the id itself.</summary>
    [Serializable]
    public class ItemId
    {
        /// <summary>
        /// The constructor is internal here, while the library lets callers make an ItemId from a
        /// unique id string.
        /// </summary>
        internal ItemId(string p_uniqueId)
        {
            UniqueId = p_uniqueId;
        }

        public string UniqueId { get; }

        public override string ToString()
        {
            return UniqueId;
        }
    }

    /// <summary>The id of the conversation (thread) an item belongs to.</summary>
    [Serializable]
    public class ConversationId
    {
        private readonly string m_id;

        internal ConversationId(string p_id)
        {
            m_id = p_id;
        }

        public override string ToString()
        {
            return m_id;
        }
    }

    /// <summary>An item as MIME: the bytes and their character set; ToString gives the text.</summary>
    [Serializable]
    public class MimeContent
    {
        public MimeContent(string characterSet, byte[] content)
        {
            CharacterSet = characterSet;
            Content = content;
        }

        public string CharacterSet { get; set; }

        public byte[] Content { get; set; }

        public override string ToString()
        {
            Encoding l_encoding;
            try
            {
                l_encoding = Encoding.GetEncoding(CharacterSet.Replace("UTF8", "UTF-8"));
            }
            catch (Exception)
            {
                l_encoding = Encoding.UTF8;
            }
            return Content == null ? "" : l_encoding.GetString(Content);
        }
    }

    /// <summary>A body text and its type; a string converts to an HTML body.</summary>
    [Serializable]
    public class MessageBody
    {
        /// <summary>
        /// The constructor is internal here, while the library's constructor taking a body type and
        /// text is public.
        /// </summary>
        internal MessageBody(BodyType p_bodyType, string p_text)
        {
            BodyType = p_bodyType;
            Text = p_text;
        }

        public BodyType BodyType { get; set; }

        public string Text { get; set; }

        public static implicit operator MessageBody(string textBody)
        {
            return new MessageBody(BodyType.HTML, textBody);
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>A name and an e-mail address; a string converts to an address.</summary>
    [Serializable]
    public class EmailAddress
    {
        public EmailAddress()
        {
        }

        /// <summary>
        /// The constructor taking a name and an address is internal here but public in the library;
        /// an empty name is kept as null.
        /// </summary>
        internal EmailAddress(string p_name, string p_address)
        {
            Name = string.IsNullOrEmpty(p_name) ? null : p_name;
            Address = p_address;
        }

        public string Name { get; set; }

        public string Address { get; set; }

        public MailboxType? MailboxType { get; set; }

        public ItemId Id { get; set; }

        public static implicit operator EmailAddress(string smtpAddress)
        {
            return new EmailAddress(null, smtpAddress);
        }
    }

    /// <summary>The list behind the collections of this API: its count and its enumeration.</summary>
    [Serializable]
    public abstract class PropertyList<T> : IEnumerable<T>
    {
        internal readonly List<T> m_items = new List<T>();

        public int Count
        {
            get { return m_items.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A list of e-mail addresses (the recipients of a message).</summary>
    [Serializable]
    public class EmailAddressCollection : PropertyList<EmailAddress>
    {
        public EmailAddress this[int index]
        {
            get { return m_items[index]; }
        }

        public EmailAddress Add(string smtpAddress)
        {
            return Add(new EmailAddress(null, smtpAddress));
        }

        /// <summary>
        /// Adding an EmailAddress object is internal here, while the library's collection allows it
        /// publicly.
        /// </summary>
        internal EmailAddress Add(EmailAddress p_address)
        {
            m_items.Add(p_address);
            return p_address;
        }
    }

    /// <summary>A list of strings (categories, companies, children).</summary>
    [Serializable]
    public class StringList : PropertyList<string>
    {
        public void Add(string s)
        {
            m_items.Add(s);
        }
    }

    /// <summary>One Internet header of a message; ToString gives "Name=Value".</summary>
    [Serializable]
    public class InternetMessageHeader
    {
        internal InternetMessageHeader(string p_name, string p_value)
        {
            Name = p_name;
            Value = p_value;
        }

        public string Name { get; }

        public string Value { get; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }

    /// <summary>The Internet headers of a message.</summary>
    [Serializable]
    public class InternetMessageHeaderCollection : PropertyList<InternetMessageHeader>
    {
    }

    /// <summary>The follow-up flag of an item.</summary>
    [Serializable]
    public class Flag
    {
        public ItemFlagStatus FlagStatus { get; set; }

        public DateTime DueDate { get; set; }
    }

    /// <summary>An attachment of an item.</summary>
    [Serializable]
    public abstract class Attachment
    {
        internal Attachment()
        {
        }

        public string Name { get; internal set; }

        public string ContentType { get; internal set; }

        public string ContentLocation { get; internal set; }

        public int Size { get; internal set; }

        public bool IsInline { get; internal set; }

        public DateTime LastModifiedTime { get; internal set; }
    }

    /// <summary>An attached file.</summary>
    [Serializable]
    public sealed class FileAttachment : Attachment
    {
        internal byte[] m_content;

        /// <summary>Writes the content of the file to a path.</summary>
        public void Load(string fileName)
        {
            // The kept bytes are written directly, whereas the library first fetches the
            // attachment's content from the server.
            File.WriteAllBytes(fileName, m_content);
        }
    }

    /// <summary>The attachments of an item.</summary>
    [Serializable]
    public sealed class AttachmentCollection : PropertyList<Attachment>
    {
        public void Clear()
        {
            m_items.Clear();
        }

        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            FileAttachment l_attachment = new FileAttachment
            {
                Name = name,
                ContentType = MimeTypes.GetMimeType(name ?? ""),
                Size = content == null ? 0 : content.Length,
                LastModifiedTime = DateTime.Now,
                m_content = content ?? new byte[0]
            };
            m_items.Add(l_attachment);
            return l_attachment;
        }

        internal void Remove(string p_name)
        {
            m_items.RemoveAll(a => a.Name == p_name);
        }
    }
}
