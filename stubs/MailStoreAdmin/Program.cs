// Stand-in for the Exchange Online administrator's tools: makes accounts and mailboxes, imports
// mail into them and shows them, in the mailbox store of the EWS stand-in (EWS_STORE, default
// "mailstore" in the current directory). Written for this project's callers; not a published tool.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace MailStoreAdmin
{
    /// <summary>
    /// MailStoreAdmin add-user ADDRESS PASSWORD [--admin] | import-eml ADDRESS FOLDERPATH FILE... | show ADDRESS
    /// </summary>
    internal static class Program
    {
        private const string USAGE =
            "usage: MailStoreAdmin add-user ADDRESS PASSWORD [--admin]\n" +
            "       MailStoreAdmin import-eml ADDRESS FOLDERPATH FILE...\n" +
            "       MailStoreAdmin show ADDRESS\n" +
            "The mailboxes are kept in EWS_STORE (default: mailstore in the current directory).";

        private static int Main(string[] p_args)
        {
            try
            {
                string l_verb = p_args.Length > 0 ? p_args[0] : "";
                if (l_verb == "add-user" && (p_args.Length == 3 || (p_args.Length == 4 && p_args[3] == "--admin")))
                {
                    bool l_new = MailStore.AddUser(p_args[1], p_args[2], p_args.Length == 4);
                    Console.WriteLine((l_new ? "added " : "updated ") + MailStore.Normalize(p_args[1]) + (p_args.Length == 4 ? " (admin)" : ""));
                    return 0;
                }
                if (l_verb == "import-eml" && p_args.Length >= 4)
                {
                    ImportEml(p_args[1], p_args[2], p_args.Skip(3));
                    return 0;
                }
                if (l_verb == "show" && p_args.Length == 2)
                {
                    Show(p_args[1]);
                    return 0;
                }
                Console.Error.WriteLine(USAGE);
                return 2;
            }
            catch (Exception l_ex)
            {
                Console.Error.WriteLine("MailStoreAdmin: " + l_ex.Message);
                return 1;
            }
        }

        /// <summary>Saves each .eml file as a message in the folder, making the folders of the path that are missing.</summary>
        private static void ImportEml(string p_address, string p_folderPath, IEnumerable<string> p_files)
        {
            ExchangeService l_service = ExchangeService.ForMailbox(p_address);
            string l_mailbox = MailStore.Normalize(p_address);
            FolderRecord l_folder = MailStore.FolderByPath(l_mailbox, "");
            foreach (string l_name in p_folderPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                l_folder = MailStore.ChildFolders(l_mailbox, l_folder.Id).FirstOrDefault(f => string.Equals(f.Name, l_name, StringComparison.OrdinalIgnoreCase))
                    ?? MailStore.CreateFolder(l_mailbox, l_folder.Id, l_name, "IPF.Note");
            }
            foreach (string l_file in p_files)
            {
                EmailMessage l_message = new EmailMessage(l_service);
                l_message.MimeContent = new MimeContent("UTF-8", File.ReadAllBytes(l_file));
                l_message.Save(new FolderId(l_folder.Id));
                Console.WriteLine("imported " + l_file + ": " + l_message.Subject);
            }
        }

        /// <summary>Prints the account, then the folder tree with each folder's class and items.</summary>
        private static void Show(string p_address)
        {
            string l_mailbox = MailStore.Normalize(p_address);
            if (!MailStore.Exists(l_mailbox))
            {
                throw new ArgumentException("no mailbox " + l_mailbox);
            }
            Console.WriteLine(l_mailbox + (MailStore.IsAdmin(l_mailbox) ? " (admin)" : ""));
            List<FolderRecord> l_folders = MailStore.Folders(l_mailbox);
            ShowFolder(l_mailbox, l_folders, l_folders.First(f => f.WellKnown == "Root"), "");
        }

        private static void ShowFolder(string p_mailbox, List<FolderRecord> p_folders, FolderRecord p_folder, string p_indent)
        {
            Console.WriteLine(p_indent + p_folder.Name + (p_folder.Class == "" ? "" : " [" + p_folder.Class + "]"));
            foreach (Dictionary<string, object> l_bag in MailStore.ReadItems(p_mailbox, p_folder.Id))
            {
                object l_date = Value(l_bag, "Start") ?? Value(l_bag, "StartDate") ?? Value(l_bag, "DateTimeReceived");
                Console.WriteLine(p_indent + "  - " + Value(l_bag, "ItemClass") + " | " + ((DateTime)l_date).ToString("yyyy-MM-dd HH:mm") + " | "
                    + (Value(l_bag, "Subject") ?? Value(l_bag, "DisplayName") ?? Value(l_bag, "FileAs")));
            }
            foreach (FolderRecord l_child in p_folders.Where(f => f.ParentId == p_folder.Id))
            {
                ShowFolder(p_mailbox, p_folders, l_child, p_indent + "  ");
            }
        }

        private static object Value(Dictionary<string, object> p_bag, string p_name)
        {
            object l_value;
            return p_bag.TryGetValue(p_name, out l_value) ? l_value : null;
        }
    }
}
