// Stand-in for the EWS Managed API's Contact and ContactGroup with their dictionaries and parts
// (Microsoft.Exchange.WebServices.Data), kept in the mailboxes of MailStore.cs; not the published
// library. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Contacts and contact groups keep their fields in the item's property bag under property
    /// names, and their constructors create the dictionaries and lists. OnSaving stamps the item
    /// class and sets FileAs. CompleteName is rebuilt on each read from the name fields and the two
    /// MAPI extended properties.
    /// </summary>
    public enum EmailAddressKey
    {
        EmailAddress1,
        EmailAddress2,
        EmailAddress3
    }

    public enum ImAddressKey
    {
        ImAddress1,
        ImAddress2,
        ImAddress3
    }

    public enum PhysicalAddressKey
    {
        Business,
        Home,
        Other
    }

    public enum PhoneNumberKey
    {
        AssistantPhone,
        BusinessFax,
        BusinessPhone,
        BusinessPhone2,
        Callback,
        CarPhone,
        CompanyMainPhone,
        HomeFax,
        HomePhone,
        HomePhone2,
        Isdn,
        MobilePhone,
        OtherFax,
        OtherTelephone,
        Pager,
        PrimaryPhone,
        RadioPhone,
        Telex,
        TtyTddPhone
    }

    /// <summary>
    /// Entries of a contact under fixed keys. Reading a key that holds nothing throws
    /// KeyNotFoundException; setting null removes the entry.
    /// </summary>
    [Serializable]
    public abstract class DictionaryProperty<TKey, TEntry>
    {
        private readonly Dictionary<TKey, TEntry> m_entries = new Dictionary<TKey, TEntry>();

        public bool Contains(TKey key)
        {
            return m_entries.ContainsKey(key);
        }

        public TEntry this[TKey key]
        {
            get { return m_entries[key]; }
            set
            {
                if (value == null)
                {
                    m_entries.Remove(key);
                }
                else
                {
                    m_entries[key] = value;
                }
            }
        }
    }

    [Serializable]
    public sealed class EmailAddressDictionary : DictionaryProperty<EmailAddressKey, EmailAddress>
    {
    }

    [Serializable]
    public sealed class ImAddressDictionary : DictionaryProperty<ImAddressKey, string>
    {
    }

    [Serializable]
    public sealed class PhoneNumberDictionary : DictionaryProperty<PhoneNumberKey, string>
    {
    }

    [Serializable]
    public sealed class PhysicalAddressDictionary : DictionaryProperty<PhysicalAddressKey, PhysicalAddressEntry>
    {
    }

    /// <summary>A postal address of a contact.</summary>
    [Serializable]
    public sealed class PhysicalAddressEntry
    {
        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string CountryOrRegion { get; set; }
    }

    /// <summary>The parts of a contact's name, as the server puts them together.</summary>
    public sealed class CompleteName
    {
        internal CompleteName(Contact p_contact)
        {
            object l_value;
            Title = p_contact.TryGetProperty(Contact.TITLE, out l_value) ? (string)l_value : null;
            Suffix = p_contact.TryGetProperty(Contact.GENERATION, out l_value) ? (string)l_value : null;
            MiddleName = p_contact.MiddleName;
            NickName = p_contact.NickName;
            Surname = p_contact.Surname;
            string[] l_names = { p_contact.GivenName, MiddleName, Surname };
            FullName = string.Join(" ", new[] { Title }.Concat(l_names).Concat(new[] { Suffix }).Where(n => !string.IsNullOrEmpty(n)));
            Initials = string.Concat(l_names.Where(n => !string.IsNullOrEmpty(n)).Select(n => n.Substring(0, 1) + "."));
        }

        public string FullName { get; }

        public string Initials { get; }

        public string MiddleName { get; }

        public string NickName { get; }

        public string Suffix { get; }

        public string Surname { get; }

        public string Title { get; }

        /// <summary>
        /// Both Yomi names always read as null in this stub, whereas the library returns the
        /// phonetic names that the server holds for the contact.
        /// </summary>
        public string YomiGivenName
        {
            get { return null; }
        }

        public string YomiSurname
        {
            get { return null; }
        }
    }

    /// <summary>A contact.</summary>
    public class Contact : Item
    {
        /// <summary>The MAPI name prefix (PR_DISPLAY_NAME_PREFIX) and generation (PR_GENERATION) that make up the complete name.</summary>
        internal static readonly ExtendedPropertyDefinition TITLE = new ExtendedPropertyDefinition(0x3A45, MapiPropertyType.String);
        internal static readonly ExtendedPropertyDefinition GENERATION = new ExtendedPropertyDefinition(0x3A05, MapiPropertyType.String);

        public Contact(ExchangeService service) : base(service)
        {
            m_bag["EmailAddresses"] = new EmailAddressDictionary();
            m_bag["ImAddresses"] = new ImAddressDictionary();
            m_bag["PhoneNumbers"] = new PhoneNumberDictionary();
            m_bag["PhysicalAddresses"] = new PhysicalAddressDictionary();
            m_bag["Companies"] = new StringList();
            m_bag["Children"] = new StringList();
        }

        internal override void OnSaving()
        {
            m_bag["ItemClass"] = "IPM.Contact";
            if (!Has("FileAs"))
            {
                m_bag["FileAs"] = string.Join(", ", new[] { Surname, GivenName }.Where(n => !string.IsNullOrEmpty(n)));
            }
        }

        /// <summary>Sets the contact's photo: an attachment named ContactPicture.jpg, replacing any earlier one.</summary>
        public void SetContactPicture(byte[] content)
        {
            Attachments.Remove("ContactPicture.jpg");
            Attachments.AddFileAttachment("ContactPicture.jpg", content);
        }

        public CompleteName CompleteName
        {
            get { return new CompleteName(this); }
        }

        public string GivenName { get { return Get<string>("GivenName"); } set { Set("GivenName", value); } }

        public string MiddleName { get { return Get<string>("MiddleName"); } set { Set("MiddleName", value); } }

        public string Surname { get { return Get<string>("Surname"); } set { Set("Surname", value); } }

        public string NickName { get { return Get<string>("NickName"); } set { Set("NickName", value); } }

        public string FileAs { get { return Get<string>("FileAs"); } set { Set("FileAs", value); } }

        public string AssistantName { get { return Get<string>("AssistantName"); } set { Set("AssistantName", value); } }

        public string CompanyName { get { return Get<string>("CompanyName"); } set { Set("CompanyName", value); } }

        public string Profession { get { return Get<string>("Profession"); } set { Set("Profession", value); } }

        public string SpouseName { get { return Get<string>("SpouseName"); } set { Set("SpouseName", value); } }

        public string JobTitle { get { return Get<string>("JobTitle"); } set { Set("JobTitle", value); } }

        public string Department { get { return Get<string>("Department"); } set { Set("Department", value); } }

        public string OfficeLocation { get { return Get<string>("OfficeLocation"); } set { Set("OfficeLocation", value); } }

        public string BusinessHomePage { get { return Get<string>("BusinessHomePage"); } set { Set("BusinessHomePage", value); } }

        public string Manager { get { return Get<string>("Manager"); } set { Set("Manager", value); } }

        public string Alias { get { return Get<string>("Alias"); } }

        public string Mileage { get { return Get<string>("Mileage"); } }

        public DateTime? Birthday { get { return Get<DateTime?>("Birthday"); } set { Set("Birthday", value); } }

        public DateTime? WeddingAnniversary { get { return Get<DateTime?>("WeddingAnniversary"); } set { Set("WeddingAnniversary", value); } }

        public EmailAddressDictionary EmailAddresses { get { return Get<EmailAddressDictionary>("EmailAddresses"); } }

        public ImAddressDictionary ImAddresses { get { return Get<ImAddressDictionary>("ImAddresses"); } }

        public PhoneNumberDictionary PhoneNumbers { get { return Get<PhoneNumberDictionary>("PhoneNumbers"); } }

        public PhysicalAddressDictionary PhysicalAddresses { get { return Get<PhysicalAddressDictionary>("PhysicalAddresses"); } }

        public StringList Companies { get { return Get<StringList>("Companies"); } }

        public StringList Children { get { return Get<StringList>("Children"); } }
    }

    /// <summary>A member of a contact group.</summary>
    [Serializable]
    public sealed class GroupMember
    {
        /// <summary>A member by its address and routing type (such as "SMTP"), without a name.</summary>
        public GroupMember(string address, string routingType)
            : this(null, address, routingType)
        {
        }

        /// <summary>A member by its name, address and routing type; the routing type is not kept.</summary>
        public GroupMember(string name, string address, string routingType)
        {
            AddressInformation = new EmailAddress(name, address);
        }

        public EmailAddress AddressInformation { get; }
    }

    /// <summary>The members of a contact group.</summary>
    [Serializable]
    public sealed class GroupMemberCollection : PropertyList<GroupMember>
    {
        public void Add(GroupMember member)
        {
            m_items.Add(member);
        }
    }

    /// <summary>A contact group (distribution list).</summary>
    public class ContactGroup : Item
    {
        public ContactGroup(ExchangeService service) : base(service)
        {
            m_bag["Members"] = new GroupMemberCollection();
        }

        internal override void OnSaving()
        {
            m_bag["ItemClass"] = "IPM.DistList";
            m_bag["FileAs"] = DisplayName;
        }

        public string DisplayName { get { return Get<string>("DisplayName"); } set { Set("DisplayName", value); } }

        public string FileAs { get { return Get<string>("FileAs"); } }

        public GroupMemberCollection Members { get { return Get<GroupMemberCollection>("Members"); } }
    }
}
