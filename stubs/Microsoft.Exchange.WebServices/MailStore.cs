// Stand-in for the Exchange Online mailboxes that the EWS Managed API talks to: accounts,
// passwords, folders and items kept on disk under the folder that EWS_STORE names (default:
// "mailstore" in the current directory), so that one process can fill a mailbox and another read
// it. Written from this project's callers; not the published library. MailStoreAdmin and the
// PowerShell stand-in reach it through the internal types below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

[assembly: InternalsVisibleTo("MailStoreAdmin")]
[assembly: InternalsVisibleTo("System.Management.Automation")]
[assembly: InternalsVisibleTo("BackEnd.Tests")]

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>One folder of a mailbox as the store keeps it.</summary>
    internal sealed class FolderRecord
    {
        internal string Id;
        internal string ParentId;
        internal string Name;
        internal string Class;
        internal string WellKnown;
        internal long Order;
        internal int ChildCount;
    }

    /// <summary>
    /// The mailboxes: one directory per address under the store folder, holding account.txt
    /// (password hash, --admin), folders/ID.folder (one text file per folder) and items/FOLDERID/ID.item
    /// (one property bag per item). Every call reads the disk, so other processes see each change;
    /// one lock keeps the threads of a process apart, and files are replaced whole.
    /// </summary>
    internal static class MailStore
    {
        private static readonly object s_lock = new object();
        private static long s_lastOrder;

        /// <summary>The store folder: EWS_STORE, else "mailstore" in the current directory.</summary>
        internal static string RootPath
        {
            get
            {
                string l_path = Environment.GetEnvironmentVariable("EWS_STORE");
                return Path.GetFullPath(string.IsNullOrEmpty(l_path) ? "mailstore" : l_path);
            }
        }

        internal static string Normalize(string p_address)
        {
            return (p_address ?? "").Trim().ToLowerInvariant();
        }

        internal static string DomainOf(string p_address)
        {
            string l_address = Normalize(p_address);
            return l_address.Substring(l_address.LastIndexOf('@') + 1);
        }

        private static string MailboxDir(string p_address)
        {
            return Path.Combine(RootPath, Normalize(p_address));
        }

        private static string AccountFile(string p_address)
        {
            return Path.Combine(MailboxDir(p_address), "account.txt");
        }

        #region Accounts

        /// <summary>True when the address is a mailbox of the store.</summary>
        internal static bool Exists(string p_address)
        {
            string l_address = Normalize(p_address);
            return IsAddress(l_address) && File.Exists(AccountFile(l_address));
        }

        /// <summary>True when the address is a mailbox and the password is its password.</summary>
        internal static bool CheckPassword(string p_address, string p_password)
        {
            Dictionary<string, string> l_account = ReadAccount(p_address);
            return l_account != null && p_password != null && l_account["password-sha256"] == Hash(p_password);
        }

        /// <summary>True when the address is a mailbox made with --admin.</summary>
        internal static bool IsAdmin(string p_address)
        {
            Dictionary<string, string> l_account = ReadAccount(p_address);
            return l_account != null && l_account["admin"] == "true";
        }

        /// <summary>The mailbox addresses of a domain, sorted.</summary>
        internal static List<string> Mailboxes(string p_domain)
        {
            string l_domain = Normalize(p_domain);
            if (!Directory.Exists(RootPath))
            {
                return new List<string>();
            }
            return Directory.GetDirectories(RootPath).Select(Path.GetFileName)
                .Where(a => Exists(a) && DomainOf(a) == l_domain).OrderBy(a => a, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Makes a mailbox with its folder tree, or for an existing one sets the password and the
        /// --admin mark. Returns true when the mailbox is new.
        /// </summary>
        internal static bool AddUser(string p_address, string p_password, bool p_admin)
        {
            string l_address = Normalize(p_address);
            if (!IsAddress(l_address) || string.IsNullOrEmpty(p_password))
            {
                throw new ArgumentException("An account needs an address name@domain and a password.");
            }
            lock (s_lock)
            {
                bool l_new = !Exists(l_address);
                Directory.CreateDirectory(Path.Combine(MailboxDir(l_address), "folders"));
                if (l_new)
                {
                    FolderRecord l_root = NewFolder(l_address, null, "Root", "", "Root");
                    FolderRecord l_top = NewFolder(l_address, l_root.Id, "Top of Information Store", "", "MsgFolderRoot");
                    string[,] l_tree = {
                        { "Inbox", "IPF.Note" }, { "Drafts", "IPF.Note" }, { "Sent Items", "IPF.Note" },
                        { "Deleted Items", "IPF.Note" }, { "Calendar", "IPF.Appointment" }, { "Contacts", "IPF.Contact" },
                        { "Tasks", "IPF.Task" }, { "Journal", "IPF.Journal" }, { "Notes", "IPF.StickyNote" } };
                    for (int i = 0; i < l_tree.GetLength(0); i++)
                    {
                        NewFolder(l_address, l_top.Id, l_tree[i, 0], l_tree[i, 1], l_tree[i, 0].Replace(" ", ""));
                    }
                }
                WriteText(AccountFile(l_address), "password-sha256=" + Hash(p_password) + "\nadmin=" + (p_admin ? "true" : "false") + "\n");
                return l_new;
            }
        }

        private static bool IsAddress(string p_address)
        {
            int l_at = p_address.IndexOf('@');
            return l_at > 0 && l_at == p_address.LastIndexOf('@') && l_at < p_address.Length - 1
                && p_address.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !p_address.StartsWith(".");
        }

        private static string Hash(string p_password)
        {
            using (SHA256 l_sha = SHA256.Create())
            {
                return BitConverter.ToString(l_sha.ComputeHash(Encoding.UTF8.GetBytes(p_password))).Replace("-", "");
            }
        }

        private static Dictionary<string, string> ReadAccount(string p_address)
        {
            if (!Exists(p_address))
            {
                return null;
            }
            return ReadFields(AccountFile(p_address));
        }

        #endregion

        #region Folders

        /// <summary>All folders of a mailbox, in the order they were made, with their child counts.</summary>
        internal static List<FolderRecord> Folders(string p_mailbox)
        {
            lock (s_lock)
            {
                string l_dir = Path.Combine(MailboxDir(p_mailbox), "folders");
                List<FolderRecord> l_folders = new List<FolderRecord>();
                foreach (string l_file in Directory.GetFiles(l_dir, "*.folder"))
                {
                    Dictionary<string, string> l_fields = ReadFields(l_file);
                    l_folders.Add(new FolderRecord
                    {
                        Id = Path.GetFileNameWithoutExtension(l_file),
                        ParentId = l_fields["parent"],
                        Name = l_fields["name"],
                        Class = l_fields["class"],
                        WellKnown = l_fields["wellknown"],
                        Order = long.Parse(l_fields["order"])
                    });
                }
                foreach (FolderRecord l_folder in l_folders)
                {
                    l_folder.ChildCount = l_folders.Count(f => f.ParentId == l_folder.Id);
                }
                return l_folders.OrderBy(f => f.Order).ToList();
            }
        }

        internal static FolderRecord WellKnownFolder(string p_mailbox, string p_wellKnown)
        {
            return Folders(p_mailbox).FirstOrDefault(f => f.WellKnown == p_wellKnown);
        }

        internal static FolderRecord GetFolder(string p_mailbox, string p_id)
        {
            return Folders(p_mailbox).FirstOrDefault(f => f.Id == p_id);
        }

        internal static List<FolderRecord> ChildFolders(string p_mailbox, string p_parentId)
        {
            List<FolderRecord> l_folders = Folders(p_mailbox);
            if (!l_folders.Any(f => f.Id == p_parentId))
            {
                throw new ServiceRemoteException("The specified object was not found in the store.");
            }
            return l_folders.Where(f => f.ParentId == p_parentId).ToList();
        }

        /// <summary>The folder under a parent whose name is given as "\Inbox\Sub" (case ignored), or null.</summary>
        internal static FolderRecord FolderByPath(string p_mailbox, string p_path)
        {
            List<FolderRecord> l_folders = Folders(p_mailbox);
            FolderRecord l_folder = l_folders.First(f => f.WellKnown == "MsgFolderRoot");
            foreach (string l_name in p_path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                l_folder = l_folders.FirstOrDefault(f => f.ParentId == l_folder.Id && string.Equals(f.Name, l_name, StringComparison.OrdinalIgnoreCase));
                if (l_folder == null)
                {
                    return null;
                }
            }
            return l_folder;
        }

        /// <summary>Makes a folder; the parent must exist and hold no folder of that name.</summary>
        internal static FolderRecord CreateFolder(string p_mailbox, string p_parentId, string p_name, string p_class)
        {
            if (string.IsNullOrEmpty(p_name))
            {
                throw new ServiceRemoteException("The folder name is empty.");
            }
            lock (s_lock)
            {
                if (ChildFolders(p_mailbox, p_parentId).Any(f => string.Equals(f.Name, p_name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ServiceRemoteException("A folder with the specified name already exists.");
                }
                return NewFolder(p_mailbox, p_parentId, p_name, p_class ?? "", "");
            }
        }

        private static FolderRecord NewFolder(string p_mailbox, string p_parentId, string p_name, string p_class, string p_wellKnown)
        {
            FolderRecord l_folder = new FolderRecord
            {
                Id = NewId(), ParentId = p_parentId ?? "", Name = p_name, Class = p_class, WellKnown = p_wellKnown, Order = NextOrder()
            };
            WriteText(Path.Combine(MailboxDir(p_mailbox), "folders", l_folder.Id + ".folder"),
                "parent=" + l_folder.ParentId + "\nclass=" + p_class + "\nwellknown=" + p_wellKnown + "\norder=" + l_folder.Order + "\nname=" + p_name + "\n");
            return l_folder;
        }

        #endregion

        #region Items

        /// <summary>Writes an item's property bag into a folder (new or replacing the old one).</summary>
        internal static void WriteItem(string p_mailbox, string p_folderId, string p_itemId, Dictionary<string, object> p_bag)
        {
            lock (s_lock)
            {
                if (GetFolder(p_mailbox, p_folderId) == null)
                {
                    throw new ServiceRemoteException("The specified folder could not be found in the store.");
                }
                string l_dir = Path.Combine(MailboxDir(p_mailbox), "items", p_folderId);
                Directory.CreateDirectory(l_dir);
                using (MemoryStream l_stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(l_stream, p_bag);
                    WriteBytes(Path.Combine(l_dir, p_itemId + ".item"), l_stream.ToArray());
                }
            }
        }

        /// <summary>An item's property bag, or null when it is not in that folder.</summary>
        internal static Dictionary<string, object> ReadItem(string p_mailbox, string p_folderId, string p_itemId)
        {
            lock (s_lock)
            {
                string l_file = Path.Combine(MailboxDir(p_mailbox), "items", p_folderId, p_itemId + ".item");
                return File.Exists(l_file) ? ReadBag(l_file) : null;
            }
        }

        /// <summary>The property bags of a folder's items, in the order they were first saved.</summary>
        internal static List<Dictionary<string, object>> ReadItems(string p_mailbox, string p_folderId)
        {
            lock (s_lock)
            {
                string l_dir = Path.Combine(MailboxDir(p_mailbox), "items", p_folderId);
                if (!Directory.Exists(l_dir))
                {
                    return new List<Dictionary<string, object>>();
                }
                return Directory.GetFiles(l_dir, "*.item").Select(ReadBag)
                    .OrderBy(b => (long)b["$order"]).ThenBy(b => (string)b["$id"], StringComparer.Ordinal).ToList();
            }
        }

        private static Dictionary<string, object> ReadBag(string p_file)
        {
            using (FileStream l_stream = File.OpenRead(p_file))
            {
                return (Dictionary<string, object>)new BinaryFormatter().Deserialize(l_stream);
            }
        }

        #endregion

        #region Files

        internal static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>A number that grows with each call, across processes too (it starts from the clock).</summary>
        internal static long NextOrder()
        {
            lock (s_lock)
            {
                s_lastOrder = Math.Max(s_lastOrder + 1, DateTime.UtcNow.Ticks);
                return s_lastOrder;
            }
        }

        private static Dictionary<string, string> ReadFields(string p_file)
        {
            Dictionary<string, string> l_fields = new Dictionary<string, string>();
            foreach (string l_line in File.ReadAllLines(p_file))
            {
                int l_eq = l_line.IndexOf('=');
                if (l_eq > 0)
                {
                    l_fields[l_line.Substring(0, l_eq)] = l_line.Substring(l_eq + 1);
                }
            }
            return l_fields;
        }

        private static void WriteText(string p_file, string p_text)
        {
            WriteBytes(p_file, Encoding.UTF8.GetBytes(p_text));
        }

        /// <summary>Writes a file whole: a reader in another process sees the old or the new content.</summary>
        private static void WriteBytes(string p_file, byte[] p_content)
        {
            string l_temp = p_file + "." + NewId() + ".tmp";
            File.WriteAllBytes(l_temp, p_content);
            if (File.Exists(p_file))
            {
                File.Replace(l_temp, p_file, null);
            }
            else
            {
                File.Move(l_temp, p_file);
            }
        }

        #endregion
    }
}
