using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Identifies a mailbox: the reader instance that found it and the mailbox's own id.
    /// </summary>
    [Serializable]
    public class MailboxID
    {
        public string m_strReaderID;
        public string m_strMailboxID;

        public MailboxID(string p_strReaderID, string p_strMailboxID)
        {
            m_strReaderID = p_strReaderID;
            m_strMailboxID = p_strMailboxID;
        }
    }

    /// <summary>
    /// A mailbox as the reader hands it on; the name is the user id it was read for.
    /// </summary>
    [Serializable]
    public class Mailbox
    {
        public MailboxID m_objMailboxID;
        public string m_strMailboxName;

        public Mailbox(MailboxID p_objMailboxID, string p_strMailboxName)
        {
            m_objMailboxID = p_objMailboxID;
            m_strMailboxName = p_strMailboxName;
        }
    }

    /// <summary>
    /// Identifies a folder inside a mailbox.
    /// </summary>
    [Serializable]
    public class FolderID
    {
        public MailboxID m_objMailboxId;
        public string m_strFolderID;

        public FolderID()
        {
        }

        public FolderID(string p_strReaderID, string p_strMailboxID, string p_strFolderID)
        {
            m_objMailboxId = new MailboxID(p_strReaderID, p_strMailboxID);
            m_strFolderID = p_strFolderID;
        }
    }

    /// <summary>
    /// The kind of a folder.
    /// </summary>
    public enum FolderType
    {
        ecMail,
        ecCalendar,
        ecContacts,
        ecOtherFolder,
        ecJournal,
        ecNote,
        ecTask
    }

    /// <summary>
    /// A folder as the reader hands it on and the writer recreates it. m_folderPath is the full
    /// path "\\mailbox\Top of Information Store\...".
    /// </summary>
    [Serializable]
    public class Folder
    {
        public FolderID m_objFolderID;
        public string m_strOwner;
        public string m_strParentFolderID;
        public string m_strFolderName;
        public string m_folderPath;
        public FolderType m_FolderType;

        public Folder(FolderID p_objFolderID, string p_strOwner, string p_strParentFolderID, string p_strFolderName)
        {
            m_objFolderID = p_objFolderID;
            m_strOwner = p_strOwner;
            m_strParentFolderID = p_strParentFolderID;
            m_strFolderName = p_strFolderName;
        }
    }
}
