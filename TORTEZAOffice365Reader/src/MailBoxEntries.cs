/*
 * Serializable records for a mailbox and its folders, where each mailbox entry keeps its folder
 * entries in a string-keyed dictionary that is created empty.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

using log4net;
using log4net.Config;

using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.Office365Reader
{
    [Serializable]
    public class MailBoxrEntry
    {
        public Mailbox mailbox;
        public Dictionary<string, FolderEntry> FolderList;

        public MailBoxrEntry()
        {
            FolderList = new Dictionary<string, FolderEntry>();
        }
            
    }

    [Serializable]
    public class FolderEntry
    {
        public string FolderPath;
        public string Folder_id;
        /// <summary>
        /// Starts false, since no constructor sets it, until code marks this folder's download as
        /// finished.
        /// </summary>
        public bool IsFolderDownloadCompleted;
        public FolderID Folder_ID;
    
    }
}
