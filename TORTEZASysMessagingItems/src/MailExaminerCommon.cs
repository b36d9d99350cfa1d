using System;
using System.Collections;
using TORTEZA.Reader;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MailExaminerCommon
{
    /// <summary>
    /// The kinds of item a scan reads.
    /// </summary>
    [Serializable]
    public class CheckItemType
    {
        public bool bCkhMail, bCkhCalendar, bCkhContact, bCkhJournal, bCkhTask;
    }

    /// <summary>
    /// The date ranges per kind; DateTime.MinValue or MaxValue leaves a range open.
    /// </summary>
    [Serializable]
    public class FilterOption
    {
        public bool bIsEmailFilter, bIsCalFilter, bIsTaskFilter;
        public DateTime ObjDateMailFrom, ObjDateMailTo, ObjDateCalFrom, ObjDateCalTo, ObjDateTaskFrom, ObjDateTaskTo;
        public CheckItemType ObjChkItemType;
    }

    /// <summary>
    /// ExcludeAll leaves the attachments out.
    /// </summary>
    [Serializable]
    public class AttachFilter
    {
        public bool ExcludeAll;
    }

    /// <summary>
    /// What a scan gets: the date ranges and the attachment rule.
    /// </summary>
    [Serializable]
    public class GetParams
    {
        public FilterOption ObjectFilter;
        public AttachFilter AttachFilter;
    }

    /// <summary>
    /// How many mails, and how many other items, the demo version hands on per mailbox.
    /// </summary>
    [Serializable]
    public class DemoLimit
    {
        public int Maildemolimit, Contactdemolimit;
    }

    /// <summary>
    /// SELECTED_ITEMS hands each mail on as an .eml file; SEARCH_FILTERS hands on its
    /// attachments instead.
    /// </summary>
    public enum Mode
    {
        SELECTED_ITEMS = 0,
        Advanced = SELECTED_ITEMS,
        SEARCH_FILTERS = 1,
        Standard = SEARCH_FILTERS
    }

    /// <summary>
    /// The parameters of a mailbox download.
    /// </summary>
    [Serializable]
    public class DownloadParams : ScanParams
    {
        public Mode m_objMode;
        public GetParams m_objGetParams;
        public DemoLimit demolimit;
        public bool IsIncludeFolders;
        /// <summary>
        /// Full folder paths in upper case with a trailing backslash.
        /// </summary>
        public ArrayList IncludeFoldrList;

        /// <summary>
        /// The mail range of ObjectFilter as text, as the reader's mail filter reads it.
        /// </summary>
        public string FromFilterDate
        {
            get { return m_objGetParams.ObjectFilter.ObjDateMailFrom.ToString(); }
        }

        public string ToFilterDate
        {
            get { return m_objGetParams.ObjectFilter.ObjDateMailTo.ToString(); }
        }
    }

    /// <summary>
    /// Sent when a mailbox is done: whose, and the reader's error code then.
    /// </summary>
    public class ClsMailboxCompletion
    {
        public string UserName;
        public int ErrorCode;
    }

    /// <summary>
    /// Sent when all items of a folder are read: which folder, and how many items it holds.
    /// </summary>
    public class ClsFolderCompletion
    {
        public FolderID m_objFolderID;
        public uint m_uiFolderItemsCnt;
    }
}
