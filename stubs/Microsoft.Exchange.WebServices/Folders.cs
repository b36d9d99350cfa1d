// Stand-in for the EWS Managed API's folders, views, search results and search filters
// (Microsoft.Exchange.WebServices.Data), acting on the mailboxes of MailStore.cs; not the
// published library. Written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The folders that every mailbox has and that can be bound by name.</summary>
    public enum WellKnownFolderName
    {
        /// <summary>
        /// Only two of the library's well-known folders exist here; the library's enum also names
        /// others, such as Inbox.
        /// </summary>
        Root,
        MsgFolderRoot
    }

    /// <summary>How the filters of a collection combine.</summary>
    public enum LogicalOperator
    {
        And,
        Or
    }

    /// <summary>The id of a folder; ToString gives the id itself.</summary>
    [Serializable]
    public class FolderId
    {
        /// <summary>
        /// The constructor is internal here, so callers can't make an id from a string or a
        /// WellKnownFolderName, unlike the library, whose constructors for both are public.
        /// </summary>
        internal FolderId(string p_uniqueId)
        {
            UniqueId = p_uniqueId;
        }

        /// <summary>
        /// UniqueId is internal here but public in the library.
        /// </summary>
        internal string UniqueId { get; }

        public override string ToString()
        {
            return UniqueId;
        }

        public override bool Equals(object obj)
        {
            return obj is FolderId && ((FolderId)obj).UniqueId == UniqueId;
        }

        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }
    }

    /// <summary>A mailbox folder.</summary>
    public class Folder
    {
        internal readonly ExchangeService m_service;
        private string m_mailbox;
        private FolderId m_id;
        private int m_childCount;

        public Folder(ExchangeService service)
        {
            m_service = service;
        }

        internal Folder(ExchangeService p_service, string p_mailbox, FolderRecord p_record)
        {
            m_service = p_service;
            m_mailbox = p_mailbox;
            m_id = new FolderId(p_record.Id);
            DisplayName = p_record.Name;
            FolderClass = p_record.Class == "" ? null : p_record.Class;
            m_childCount = p_record.ChildCount;
        }

        public FolderId Id
        {
            get { return m_id; }
        }

        public string DisplayName { get; set; }

        public string FolderClass { get; set; }

        public int ChildFolderCount
        {
            get { return m_childCount; }
        }

        /// <summary>Binds to a well-known folder of the service's mailbox.</summary>
        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            string l_mailbox = service.OpenMailbox();
            return new Folder(service, l_mailbox, MailStore.WellKnownFolder(l_mailbox, name.ToString()));
        }

        /// <summary>Makes the folder under a parent folder; a folder of the same name there makes it fail.</summary>
        public void Save(FolderId parentFolderId)
        {
            if (m_id != null)
            {
                throw new ServiceLocalException("This operation can't be performed because this service object already has an ID.");
            }
            m_mailbox = m_service.OpenMailbox();
            FolderRecord l_record = MailStore.CreateFolder(m_mailbox, parentFolderId.UniqueId, DisplayName, FolderClass);
            m_id = new FolderId(l_record.Id);
            m_childCount = 0;
        }

        /// <summary>The child folders, one page of the view.</summary>
        public FindFoldersResults FindFolders(FolderView view)
        {
            return m_service.FindFolders(SavedId(), null, view);
        }

        /// <summary>The items of the folder, one page of the view.</summary>
        public FindItemsResults<Item> FindItems(ItemView view)
        {
            return FindItems(null, view);
        }

        /// <summary>The items of the folder that match the filter, one page of the view.</summary>
        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view)
        {
            string l_mailbox = m_service.OpenMailbox();
            string l_folderId = SavedId().UniqueId;
            if (MailStore.GetFolder(l_mailbox, l_folderId) == null)
            {
                throw new ServiceRemoteException("The specified folder could not be found in the store.");
            }
            // Every item of the folder is read whole from MailStore, and the filter is evaluated
            // in process against each bag's values. The library instead sends the filter to the
            // server, which returns only the matching items.
            List<Item> l_items = MailStore.ReadItems(l_mailbox, l_folderId)
                .Select(b => Item.FromBag(m_service, l_mailbox, b))
                .Where(i => searchFilter == null || searchFilter.Matches(i.FilterValue))
                .ToList();
            return new FindItemsResults<Item>(l_items, view.PageSize, view.Offset);
        }

        private FolderId SavedId()
        {
            if (m_id == null)
            {
                throw new ServiceLocalException("This operation isn't supported on a folder that hasn't been saved.");
            }
            return m_id;
        }

        /// <summary>What a search filter compares for this folder.</summary>
        internal object FilterValue(PropertyDefinitionBase p_property)
        {
            switch (p_property.m_name)
            {
                case "DisplayName": return DisplayName;
                case "FolderClass": return FolderClass;
                case "Id": return m_id == null ? null : m_id.UniqueId;
                default: return null;
            }
        }
    }

    /// <summary>A folder of appointments.</summary>
    public class CalendarFolder : Folder
    {
        public CalendarFolder(ExchangeService service) : base(service)
        {
            FolderClass = "IPF.Appointment";
        }
    }

    /// <summary>A folder of contacts and contact groups.</summary>
    public class ContactsFolder : Folder
    {
        public ContactsFolder(ExchangeService service) : base(service)
        {
            FolderClass = "IPF.Contact";
        }
    }

    /// <summary>A folder of tasks.</summary>
    public class TasksFolder : Folder
    {
        public TasksFolder(ExchangeService service) : base(service)
        {
            FolderClass = "IPF.Task";
        }
    }

    /// <summary>A page of folders: how many, from which offset.</summary>
    public class FolderView
    {
        public FolderView(int pageSize) : this(pageSize, 0)
        {
        }

        public FolderView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        /// <summary>
        /// PageSize is internal and read-only here. In the library it is public and can be set
        /// after the view is made.
        /// </summary>
        internal int PageSize { get; }

        public int Offset { get; set; }
    }

    /// <summary>A page of items: how many, from which offset.</summary>
    public class ItemView
    {
        public ItemView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        internal int PageSize { get; }

        public int Offset { get; set; }
    }

    /// <summary>One page of folders found.</summary>
    public class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(List<Folder> p_all, FolderView p_view)
        {
            Folders = new Collection<Folder>(p_all.Skip(p_view.Offset).Take(p_view.PageSize).ToList());
            // Unlike the library's result, this one gives no TotalCount or NextPageOffset.
            // MoreAvailable comes only from the page: an offset of 10 with 5 of 20 folders taken
            // gives 15 < 20, so true.
            MoreAvailable = p_view.Offset + Folders.Count < p_all.Count;
        }

        public Collection<Folder> Folders { get; }

        public bool MoreAvailable { get; }

        public IEnumerator<Folder> GetEnumerator()
        {
            return Folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>One page of items found.</summary>
    public class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(List<TItem> p_all, int p_pageSize, int p_offset)
        {
            Items = new Collection<TItem>(p_all.Skip(p_offset).Take(p_pageSize).ToList());
            MoreAvailable = p_offset + Items.Count < p_all.Count;
        }

        public Collection<TItem> Items { get; }

        public bool MoreAvailable { get; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A condition on the properties of folders or items.</summary>
    public abstract class SearchFilter
    {
        /// <summary>True when the object whose property values the function gives passes the filter.</summary>
        internal abstract bool Matches(Func<PropertyDefinitionBase, object> p_value);

        /// <summary>Compares a property value with a filter value: dates as dates, numbers as numbers, else as text; null when they do not compare.</summary>
        private static int? Compare(object p_left, object p_right)
        {
            if (p_left == null || p_right == null)
            {
                return null;
            }
            if (p_left is DateTime || p_right is DateTime)
            {
                DateTime? l_left = AsDate(p_left), l_right = AsDate(p_right);
                return l_left.HasValue && l_right.HasValue ? l_left.Value.CompareTo(l_right.Value) : (int?)null;
            }
            if ((p_left is IConvertible) && !(p_left is string) && (p_right is IConvertible) && !(p_right is string))
            {
                return Convert.ToDouble(p_left).CompareTo(Convert.ToDouble(p_right));
            }
            return string.CompareOrdinal(p_left.ToString(), p_right.ToString());
        }

        private static DateTime? AsDate(object p_value)
        {
            DateTime l_date;
            if (p_value is DateTime)
            {
                l_date = (DateTime)p_value;
            }
            else if (!DateTime.TryParse(p_value.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out l_date))
            {
                return null;
            }
            return l_date.Kind == DateTimeKind.Utc ? l_date.ToLocalTime() : l_date;
        }

        /// <summary>Property greater than a value.</summary>
        public class IsGreaterThan : SearchFilter
        {
            private readonly PropertyDefinitionBase m_property;
            private readonly object m_value;

            public IsGreaterThan(PropertyDefinitionBase propertyDefinition, object value)
            {
                m_property = propertyDefinition;
                m_value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> p_value)
            {
                return Compare(p_value(m_property), m_value) > 0;
            }
        }

        /// <summary>Property greater than or equal to a value.</summary>
        public class IsGreaterThanOrEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase m_property;
            private readonly object m_value;

            public IsGreaterThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                m_property = propertyDefinition;
                m_value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> p_value)
            {
                return Compare(p_value(m_property), m_value) >= 0;
            }
        }

        /// <summary>Property less than a value.</summary>
        public class IsLessThan : SearchFilter
        {
            private readonly PropertyDefinitionBase m_property;
            private readonly object m_value;

            public IsLessThan(PropertyDefinitionBase propertyDefinition, object value)
            {
                m_property = propertyDefinition;
                m_value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> p_value)
            {
                return Compare(p_value(m_property), m_value) < 0;
            }
        }

        /// <summary>Property less than or equal to a value.</summary>
        public class IsLessThanOrEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase m_property;
            private readonly object m_value;

            public IsLessThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                m_property = propertyDefinition;
                m_value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> p_value)
            {
                return Compare(p_value(m_property), m_value) <= 0;
            }
        }

        /// <summary>Text property containing a value, case ignored.</summary>
        public class ContainsSubstring : SearchFilter
        {
            private readonly PropertyDefinitionBase m_property;
            private readonly string m_value;

            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value)
            {
                m_property = propertyDefinition;
                m_value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> p_value)
            {
                string l_text = p_value(m_property) as string;
                return l_text != null && m_value != null && l_text.IndexOf(m_value, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>Filters combined with And or Or.</summary>
        public class SearchFilterCollection : SearchFilter
        {
            private readonly LogicalOperator m_operator;
            private readonly List<SearchFilter> m_filters = new List<SearchFilter>();

            public SearchFilterCollection(LogicalOperator logicalOperator)
            {
                m_operator = logicalOperator;
            }

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters) : this(logicalOperator)
            {
                m_filters.AddRange(searchFilters);
            }

            public void Add(SearchFilter searchFilter)
            {
                m_filters.Add(searchFilter);
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> p_value)
            {
                return m_operator == LogicalOperator.And ? m_filters.All(f => f.Matches(p_value)) : m_filters.Any(f => f.Matches(p_value));
            }
        }
    }
}
