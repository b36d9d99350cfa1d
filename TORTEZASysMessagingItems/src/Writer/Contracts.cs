using System;
using System.Net;
using TORTEZA.SysMessagingItems;

/// <summary>
/// What the writer is asked to save: one item, as the Manager and the writer's replay hand it on.
/// Global, so that it does not clash with System.Windows.Forms.CreateParams where both are imported.
/// </summary>
public class CreateParams
{
    public GenericMessageItem objGenericMsgItem;
}

namespace TORTEZA.Writer
{
    /// <summary>
    /// The kinds of item the writer reports.
    /// </summary>
    public enum ItemType
    {
        Mail,
        Contact,
        Appointment,
        Task,
        DistributionList
    }

    /// <summary>
    /// One item the writer saved or failed to save.
    /// </summary>
    public class ItemInfo
    {
        public string ReaderID;
        public ItemType Type;
        public string Subject;
        public string FolderPath;
    }

    /// <summary>
    /// A file the writer moved on to.
    /// </summary>
    public class ExportFileInfo
    {
    }

    public delegate void ExportCompleted();
    public delegate void ExportFailure(ItemInfo p_objItemInfo);
    public delegate void ExportSuccess(ItemInfo p_objItemInfo);
    public delegate void ExportDriveFull();
    public delegate void ExportFileNameChanged(ExportFileInfo p_objExportFileInfo);
    public delegate void UserAuthentication();
}

namespace TORTEZA.Writer.SysWriterCommon
{
    /// <summary>
    /// What a writer is created with: a temporary folder, whether the admin impersonates the
    /// target user, and the credentials (ExchangeUserCredentials).
    /// </summary>
    public class CreateMailboxWriterParams
    {
        public string tempPath;
        public bool ISOffice365UserImpersonation;
        public object userInfo;
    }

    /// <summary>
    /// The account that signs in (UserAdmin) and, with impersonation, the SMTP address of the
    /// mailbox written to (SamAccountName).
    /// </summary>
    public class ExchangeUserCredentials
    {
        public NetworkCredential UserAdmin;
        public string SamAccountName;
    }
}

namespace TORTEZA.Writer.IMailboxWriter
{
    using TORTEZA.Writer.SysWriterCommon;

    /// <summary>
    /// Makes a writer for one destination mailbox.
    /// </summary>
    public abstract class IMailboxWriterFactory
    {
        public abstract IMailboxWriter CreateInstance(CreateMailboxWriterParams p_objCreateParam);
    }

    /// <summary>
    /// What the Manager's WriterManager uses of a writer: folders and items in, replay of the kept
    /// items, and the failure events.
    /// </summary>
    public interface IMailboxWriter
    {
        bool AddFolder(Folder p_objFolder);
        bool AddItem(Folder p_objFolder, CreateParams p_objParams);
        bool Resume();
        event ExportFailure OnExportFailure;
        event ExportDriveFull OnExportDriveFull;
    }

    /// <summary>
    /// A writer that also reports each saved item and the end of a replay.
    /// </summary>
    public interface ImailBoxWriter2 : IMailboxWriter
    {
        event ExportSuccess OnExportSuccess;
        event ExportCompleted OnExportCompleted;
    }
}
