/*
 * Walks an Exchange mailbox folder tree through EWS: it registers each newly seen folder, pages
 * through its items and hands each page to a reader for that item type. Getsubfolders lists the
 * children of a folder in pages. For each child it either only recurses (the child is already
 * complete) or records it in the per-mailbox FolderList, asks CheckFolderLimitExceeds and the
 * include list whether its items are wanted, builds a filter with GetDateFilter and passes each
 * page of 200 items to ExecuteItemList. ExecuteItemList chooses ReadMails, ReadCalendars,
 * ReadContacts or ReadTasks by folder class. Shared fields carry the stop, connection and
 * demo-limit state between all these methods, and m_ItemIdList_To_Resume keeps item ID strings per
 * folder so an interrupted folder skips those items on a later pass. ReadContacts starts one task
 * per contact, throttled by a shared counter and a ManualResetEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.SysMessagingItems;
using System.IO.Compression;
using MessagingHelper.CrossCutting;
using log4net;
using System.Configuration;
using TORTEZA.Office365Reader;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;
using Item = Microsoft.Exchange.WebServices.Data.Item;
namespace TORTEZA.Office365Reader
{
    internal partial class Office365MailReader : ICloudReader
    {
        #region "Get Subfolders"
        // Recursive method to get subfolders in mailbox root folder.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Getsubfolders(string folderID, Folder p_objFolder, string ParentFolderPath, string p_ParentFolderId)
        {
            // p_objFolder is the folder whose children are listed. ParentFolderPath is the
            // relative path built so far, and p_ParentFolderId is the local folder ID given as
            // parent to each new child record. Nothing is returned: results leave through
            // folderFoundHandler, folderItemsCompletion, the FolderList entries and the shared
            // flags.
            FolderView objview = null;
            Folder currfold = null;


            ItemView iview = null;

            string ParentFolderId = null;
            string folderName = null;
            string folderPath = null;
            string folderCompletePath = null;

            // Items are fetched 200 per page. offset and moreAvailable are reset at the top of
            // each child's pass, and a new ItemView is built from them for each child.
            int pageSize = 200;
            int offset = 0;
            bool moreAvailable = true;
            // Declared once for all children of this call and passed by ref to GetDateFilter,
            // which sets it to true only when it builds a range.
            bool ApplyDateFilter = false;


            try
            {
                ExceptionLogger.logDebug(" In getsubfolders method :: ", null);

                // A requested stop is honoured before any server call is made.
                if (m_IsStop)
                {
                    return;
                }
                // CheckInternetConnection failing sets m_isNetConnection_notavailable, which later
                // decides whether a folder counts as completed or is kept for resume.
                if (!CheckInternetConnection())
                {
                    m_isNetConnection_notavailable = true;
                    return;
                }
                // Child folders are listed 1000 per page, unlike items, which are listed 200 per
                // page.
                int folderpageSize = 1000;
                int foldersoffset = 0;
                bool MorefoldersAvailable = true;
                List<Folder> lstFolders = new List<Folder>();
                currfold = p_objFolder;
                // Once every enabled demo limit is reached, nothing below this folder is even
                // listed.
                if (m_IsDemo && m_IsAllDemoLimitCompleted)
                {
                    return;
                }
                int foldercounter = 0;
                // Folder listing is paged 1000 at a time. After a failure, it retries only while
                // the connection is up and fewer than four passes have been made. Then it abandons
                // the mailbox level on a disconnect, and otherwise walks what it has listed.
                while (MorefoldersAvailable)
                {

                    // The counter grows on every pass, successful pages included. So after three
                    // good pages a failure on the fourth pass is no longer retried.
                    foldercounter++;
                    try
                    {
                        FindFoldersResults fresInner = null;
                        // A fresh view is built from foldersoffset on every pass, so a retried
                        // pass asks for the same page again.
                        objview = new FolderView(folderpageSize, foldersoffset);

                        if (objview != null)
                        {
                            fresInner = currfold.FindFolders(objview);
                            if (fresInner != null)
                            {
                                // The folders of every page are gathered in lstFolders and
                                // walked below.
                                lstFolders.AddRange(fresInner);
                            }
                            MorefoldersAvailable = fresInner.MoreAvailable;
                            if (MorefoldersAvailable)
                            {
                                // Each pass builds a new FolderView from foldersoffset, so the
                                // next page starts one page further on.
                                foldersoffset = objview.Offset + folderpageSize;
                            }
                        }

                    }
                    catch (Exception ex)
                    {


                        ExceptionLogger.logError("Class-> " + m_ClassName + " getsubfolders:while reading folder list ", ex);
                        ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                        // A retry keeps the same offset, because foldersoffset only moves forward
                        // after a page is read.
                        if (InternetConnection() == true && foldercounter <= 3)
                        {
                            continue;
                        }
                        else
                        {
                            // On a disconnect, the method returns without walking any of the
                            // folders already listed, and m_ConnectionError tells the callers up
                            // the recursion to stop as well.
                            if (IsConnectionDisconnectedExcpetion(ex) == true)
                            {
                                m_ConnectionError = true;
                                return;
                            }
                            // Any other lasting error ends the listing; the folders listed so
                            // far are walked.
                            break;
                        }
                    }
                }

                // The paging view and the parent folder reference are dropped before the walk of
                // the listed children starts.
                objview = null;
                currfold = null;


                // Each listed child is handled in turn. An exception for one child is caught at
                // the end of the loop body, so its siblings are still processed.
                foreach (Folder f in lstFolders)
                {
                    folderName = null;
                    folderPath = null;
                    ParentFolderId = null;
                    folderCompletePath = null;
                    // Per-child state starts empty, so no path or ID carries over from the
                    // previous sibling.
                    offset = 0;
                    moreAvailable = true;

                    // CheckFolderLimitExceeds may have set m_IsAllDemoLimitCompleted while an
                    // earlier sibling was handled, which ends the walk here.
                    if (m_IsDemo && m_IsAllDemoLimitCompleted)
                    {
                        break;
                    }

                    FolderEntry objFolderEntry = null;
                    // Filled and handed to folderItemsCompletion only after the child's items have
                    // been paged.
                    ClsFolderCompletion varfoldercompletion = new ClsFolderCompletion();
                    int varSFolderTotalItems = 0;
                    try
                    {
                        if (m_IsStop)
                        {
                            break;
                        }
                        if (!CheckInternetConnection())
                        {
                            m_isNetConnection_notavailable = true;
                            break;
                        }
                        //reset inital point for each folder
                        FolderID fID = null;
                        // Each child's item paging starts at offset 0.
                        iview = new ItemView(pageSize, offset);


                        if (f != null)
                        {
                            // m_UserList is keyed by mailbox name, and FolderList by the EWS
                            // folder ID string. A child already marked complete is not read again:
                            // only its subtree is walked, with its stored local ID as parent.
                            if (m_UserList[m_objMailbox.m_strMailboxName].FolderList.ContainsKey(f.Id.ToString()) && m_UserList[m_objMailbox.m_strMailboxName].FolderList[f.Id.ToString()].IsFolderDownloadCompleted == true && !m_IsStop)
                            {
                                if (f.ChildFolderCount > 0)
                                {
                                    folderPath = ParentFolderPath + "\\" + f.DisplayName;
                                    string FLrLocalID = m_UserList[m_objMailbox.m_strMailboxName].FolderList[f.Id.ToString()].Folder_ID.m_strFolderID;
                                    Getsubfolders(f.Id.ToString(), f, folderPath, FLrLocalID);
                                }
                                else
                                {
                                    // A completed child with no subfolders is only logged, and the
                                    // loop moves on.
                                    ExceptionLogger.logError("Folder " + m_UserList[m_objMailbox.m_strMailboxName].FolderList[f.Id.ToString()].FolderPath + "already completed::", null);
                                }
                                continue;
                            }
                            try
                            {
                                // A first-seen child gets a new local FolderID made from the run
                                // GUID, the mailbox ID and a fresh GUID.
                                if (!m_UserList[m_objMailbox.m_strMailboxName].FolderList.ContainsKey(f.Id.ToString()))
                                {


                                    fID = new FolderID(m_GUID.ToString(), m_objMailbox.m_objMailboxID.m_strMailboxID, System.Guid.NewGuid().ToString());
                                    ParentFolderId = p_ParentFolderId;
                                    folderName = f.DisplayName;
                                    folderPath = ParentFolderPath + "\\" + folderName;
                                    folderCompletePath = "\\\\" + m_objMailbox.m_strMailboxName + "\\" + folderPath + "\\";
                                    // With an empty parent ID or an empty display name, the child
                                    // is neither announced nor added to FolderList.
                                    if (fID != null && !string.IsNullOrEmpty(ParentFolderId) && !string.IsNullOrEmpty(folderName))
                                    {

                                        TORTEZA.SysMessagingItems.Folder folderInfo = new TORTEZA.SysMessagingItems.Folder(fID, m_AdminUser, ParentFolderId, folderName);
                                        folderInfo.m_folderPath = folderCompletePath.TrimEnd(new char[] { '\\' });

                                        SetFolderType(ref folderInfo, f);
                                        // In include mode, the child is announced only if its
                                        // upper-cased complete path, trailing backslash included,
                                        // is in m_IncludeFolders.
                                        if (m_IsIncludeFolders)
                                        {
                                            if (m_IncludeFolders.Contains(folderCompletePath.ToUpper()))
                                            {
                                                // CheckFolderLimitExceeds also refreshes
                                                // m_IsAllDemoLimitCompleted as a side effect. A
                                                // child that is not announced here is still recorded
                                                // in FolderList below.
                                                if (CheckFolderLimitExceeds(f) == false)
                                                {
                                                    if (folderFoundHandler != null)
                                                    {
                                                        folderFoundHandler(folderInfo);
                                                    }

                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (CheckFolderLimitExceeds(f) == false)
                                            {
                                                if (folderFoundHandler != null)
                                                {
                                                    folderFoundHandler(folderInfo);
                                                }
                                            }

                                        }
                                        // The entry is added whether or not the child was
                                        // announced, so the later FolderList lookups by f.Id find
                                        // it.
                                        objFolderEntry = new FolderEntry();
                                        objFolderEntry.Folder_id = f.Id.ToString();
                                        objFolderEntry.FolderPath = folderCompletePath;
                                        objFolderEntry.Folder_ID = fID;
                                        m_UserList[m_objMailbox.m_strMailboxName].FolderList.Add(f.Id.ToString(), objFolderEntry);
                                    }
                                }
                                else
                                {
                                    // The child is known but not complete, so an earlier pass was
                                    // interrupted. Its stored local FolderID is reused and only
                                    // the paths are rebuilt.
                                    folderPath = ParentFolderPath + "\\" + f.DisplayName;
                                    folderCompletePath = "\\\\" + m_objMailbox.m_strMailboxName + "\\" + folderPath + "\\";
                                    fID = m_UserList[m_objMailbox.m_strMailboxName].FolderList[f.Id.ToString()].Folder_ID;
                                }

                            }
                            catch (Exception excIn)
                            {

                                // A registration error is logged and processing of this child goes
                                // on, with fID possibly still null.
                                ExceptionLogger.logError("Class-> " + m_ClassName + "->getsubfolders():: Inside Foreach ::FolderEvent:: ", excIn);
                                ExceptionLogger.logError("Stack Trace :: " + excIn.StackTrace, null);
                            }

                            // m_ConnectionError may have been set by a recursive call or by an
                            // earlier sibling. Either way it ends the walk of the remaining
                            // siblings.
                            if (m_ConnectionError == true)

                                break;
                            if (!CheckInternetConnection())
                            {
                                m_isNetConnection_notavailable = true;
                                break;
                            }

                            // These are the same classes that CheckFolderLimitExceeds rejects
                            // first. Such children are marked complete below without reading items
                            // or counting toward m_FolderCompltedCNT, but their subfolders are
                            // still walked.
                            if (f.FolderClass != "IPF.Configuration" && f.FolderClass != "IPF.Journal"
                                && f.FolderClass != "IPF.Files" && f.FolderClass != "IPF.StickyNote"
                                && f.FolderClass != "IPF.Contact.MOC.ImContactList" && f.FolderClass != "IPF.Contact.GalContacts"
                                && f.FolderClass != "IPF.Contact.RecipientCache" && f.FolderClass != "IPF.Contact.MOC.QuickContacts"
                                && f.FolderClass != "" && f.FolderClass != null)
                            {

                                List<Microsoft.Exchange.WebServices.Data.Item> itemResults = null;
                                // A child outside the include list is marked complete and counted,
                                // but its items are not read. Its subfolders are still visited,
                                // since an included folder may lie below it.
                                if (m_IsIncludeFolders == true && m_IncludeFolders.Contains(folderCompletePath.ToUpper()) == false)
                                {
                                    if (!m_IsStop)
                                    {
                                        m_UserList[m_objMailbox.m_strMailboxName].FolderList[f.Id.ToString()].IsFolderDownloadCompleted = true;
                                        m_FolderCompltedCNT++;
                                        calculatePercentage();
                                    }
                                    if (f.ChildFolderCount > 0)
                                    {
                                        Getsubfolders(f.Id.ToString(), f, folderPath, fID.m_strFolderID);
                                    }

                                    continue;
                                }
                                else if (CheckFolderLimitExceeds(f))
                                {
                                    if (!m_IsStop)
                                    {
                                        m_UserList[m_objMailbox.m_strMailboxName].FolderList[f.Id.ToString()].IsFolderDownloadCompleted = true;
                                        m_FolderCompltedCNT++;
                                        calculatePercentage();
                                    }
                                    if (f.ChildFolderCount > 0)
                                    {
                                        Getsubfolders(f.Id.ToString(), f, folderPath, fID.m_strFolderID);
                                    }

                                    continue;
                                }

                                itemResults = new List<Item>();
                                List<string> downloadedIDs = null;

                                SearchFilter.SearchFilterCollection filterSettings = null;
                                // A new filter is built for each child, chosen by that child's
                                // folder class.
                                filterSettings = GetDateFilter(f, ref ApplyDateFilter);
                                FindItemsResults<Item> findResults = null;
                                if (!CheckInternetConnection())
                                {
                                    m_isNetConnection_notavailable = true;
                                    break;
                                }
                                // The child's complete path is logged before its items are paged.
                                ExceptionLogger.logError(folderCompletePath, null);
                                // m_CompletedList is the list stored as the child's resume list
                                // when paging is interrupted.
                                if (m_CompletedList == null)
                                {
                                    m_CompletedList = new List<string>();
                                }
                                // One pass per page of up to 200 items, until the server reports
                                // no more or a break ends the paging.
                                while (moreAvailable)
                                {
                                    try
                                    {
                                        findResults = null;
                                        itemResults = null;
                                        if (f.FolderClass != null && f.FolderClass != "")
                                        {
                                            // Classes other than appointment, contact, birthday
                                            // and task count as mail, so the mail demo limit
                                            // governs them.
                                            if (f.FolderClass != "IPF.Appointment" && f.FolderClass != "IPF.Contact" && f.FolderClass != "IPF.Appointment.Birthday" && f.FolderClass != "IPF.Task")
                                            {
                                                if (m_IsDemo && m_IsMailComplete)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (m_IsDemo && m_IsMailComplete)
                                            {
                                                break;
                                            }
                                        }
                                        if (f.FolderClass == "IPF.Appointment" || f.FolderClass == "IPF.Appointment.Birthday")
                                        {
                                            if (m_IsDemo && m_IsCalCompelte)
                                            {
                                                break;
                                            }
                                        }
                                        // Contact and task demo limits are checked against item
                                        // counts here, while CheckFolderLimitExceeds uses the
                                        // completion flags instead.
                                        if (f.FolderClass == "IPF.Contact" && m_IsDemo && m_ContactCount >= m_DemoItemCount)
                                        {
                                            break;
                                        }
                                        if (f.FolderClass == "IPF.Task" && m_IsDemo && m_TaskCount >= m_DemoItemCount)
                                        {
                                            break;
                                        }
                                        itemResults = new List<Item>();
                                        if (m_IsStop)
                                        {
                                            break;

                                        }
                                        try
                                        {
                                            // The filtered search is used only while
                                            // ApplyDateFilter is true.
                                            if (ApplyDateFilter)
                                            {
                                                findResults = f.FindItems(filterSettings, iview);
                                            }
                                            else
                                            {
                                                findResults = f.FindItems(iview);
                                            }

                                        }
                                        catch (ServerBusyException exSBex)
                                        {

                                            // The thread sleeps for the back-off the server asks
                                            // for. The rest of the pass then fails on the null
                                            // result and is caught at the end of the loop without
                                            // moving the offset, so the same page is requested on
                                            // the next pass.
                                            if (exSBex.BackOffMilliseconds > 0)
                                            {
                                                ExceptionLogger.logError("Class-> " + m_ClassName + ": GetSubFolders: " + exSBex.BackOffMilliseconds.ToString(), null);
                                                System.Threading.Thread.Sleep(exSBex.BackOffMilliseconds);

                                            }
                                            // If the connection is gone after a busy response, the
                                            // paging stops and the child is kept for resume.
                                            if (InternetConnection() == false)
                                            {
                                                m_ConnectionError = true;
                                                break;
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            ExceptionLogger.logError("Class-> " + m_ClassName + ": GetSubFolders: " + ex.Message, null);
                                            if (InternetConnection() == false || IsConnectionDisconnectedExcpetion(ex))
                                            {
                                                m_ConnectionError = true;
                                            }
                                            // Any error but a busy server ends the paging of this
                                            // folder, instead of asking for the same page forever.
                                            break;
                                        }



                                        // When a resume list exists for this child, only items
                                        // whose ID string is not in it are passed on.
                                        if (m_ItemIdList_To_Resume != null)
                                        {
                                            if (m_ItemIdList_To_Resume.ContainsKey(f.Id.ToString()))
                                            {
                                                try
                                                {
                                                    downloadedIDs = m_ItemIdList_To_Resume[f.Id.ToString()];
                                                    // If this filtering throws, the error is logged and
                                                    // the page passes no items on, although the offset
                                                    // still advances.
                                                    itemResults.AddRange(findResults.Items.Where(iteminres => !downloadedIDs.Contains(iteminres.Id.ToString())).ToList<Item>());
                                                }
                                                catch (Exception ex)
                                                {
                                                    ExceptionLogger.logError("Class-> " + m_ClassName + " getsubfolders::While :: ResumeBlock ::", ex);
                                                    ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                                                }
                                            }
                                            else
                                            {
                                                itemResults.AddRange(findResults);
                                            }
                                        }
                                        else
                                        {
                                            itemResults.AddRange(findResults);
                                        }
                                        // The page's items are processed before the offset moves
                                        // on. ExecuteItemList also records this child as the
                                        // current folder.
                                        ExecuteItemList(f, folderCompletePath, itemResults, fID);
                                        moreAvailable = findResults.MoreAvailable;
                                        if (moreAvailable)
                                        {
                                            // The offset is moved on the ItemView itself, for
                                            // example from 200 to 400 after the second page.
                                            iview.Offset += pageSize;
                                        }
                                        // Every item found on the page is counted, including items
                                        // dropped by the resume filter.
                                        varSFolderTotalItems += findResults.Items.Count;
                                    }
                                    catch (ServiceRequestException)
                                    {
                                    }
                                    catch (Exception ex)
                                    {
                                        // A ServiceRequestException is swallowed above without
                                        // logging. Other errors are logged here, and both leave
                                        // the offset unchanged, so the same page is tried again
                                        // unless a disconnect is reported.
                                        ExceptionLogger.logError("Class-> " + m_ClassName + " getsubfolders:While reading list of folder items ", ex);
                                        ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                                        if (IsConnectionDisconnectedExcpetion(ex))
                                        {
                                            m_ConnectionError = true;
                                            break;
                                        }
                                    }
                                }
                                findResults = null;
                                // A child counts as fully downloaded only when paging ended with
                                // no stop, no lost network and no connection error.
                                if (!m_IsStop && !m_isNetConnection_notavailable && !m_ConnectionError)
                                {

                                    // After a full download, the child's resume entry is dropped
                                    // and m_CompletedList is cleared and nulled, so the next child
                                    // starts a new list.
                                    m_UserList[m_objMailbox.m_strMailboxName].FolderList[f.Id.ToString()].IsFolderDownloadCompleted = true;

                                    if (m_CompletedList != null)
                                    {
                                        m_CompletedList.Clear();
                                    }
                                    m_CompletedList = null;
                                    if (m_ItemIdList_To_Resume.ContainsKey(f.Id.ToString()))
                                    {
                                        m_ItemIdList_To_Resume.Remove(f.Id.ToString());
                                    }
                                }
                                else
                                {
                                    // After an interruption, the current m_CompletedList is stored
                                    // under the child's EWS ID, for the resume filter to use on a
                                    // later pass.
                                    if (!m_ItemIdList_To_Resume.ContainsKey(f.Id.ToString()))
                                    {
                                        m_ItemIdList_To_Resume.Add(f.Id.ToString(), m_CompletedList);
                                    }
                                    else
                                    {
                                        m_ItemIdList_To_Resume[f.Id.ToString()] = m_CompletedList;
                                    }

                                }
                                // Completion is reported even after an interruption, as long as no
                                // stop was requested. The count is the number of items found over
                                // the pages that were read.
                                if (!m_IsStop)
                                {
                                    varfoldercompletion.m_objFolderID = fID;

                                    // The item total is cast to uint for the completion record.
                                    varfoldercompletion.m_uiFolderItemsCnt = (uint)varSFolderTotalItems;
                                    if (folderItemsCompletion != null)
                                    {
                                        folderItemsCompletion(varfoldercompletion);
                                    }
                                    m_FolderCompltedCNT++;
                                    calculatePercentage();

                                }
                            }
                            else
                            {
                                // A child with an excluded class is only marked complete.
                                m_UserList[m_objMailbox.m_strMailboxName].FolderList[f.Id.ToString()].IsFolderDownloadCompleted = true;
                            }
                            // Subfolders are walked after the child's own items, with the child's
                            // local ID as their parent.
                            if (!m_IsStop)
                            {
                                if (f.ChildFolderCount > 0)
                                {
                                    Getsubfolders(f.Id.ToString(), f, folderPath, fID.m_strFolderID);
                                }
                            }
                        }
                    }
                    catch (Exception Exc)
                    {

                        // Any error for this child is logged here and the loop goes on to the next
                        // sibling.
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->getsubfolders():: Inside Foreach :: ", Exc);
                        ExceptionLogger.logError("Stack Trace :: " + Exc.StackTrace, null);
                    }
                    finally
                    {

                        // A full garbage collection runs after every child, whether it succeeded
                        // or not.
                        GC.Collect();

                    }
                }
                ExceptionLogger.logDebug(" Out getsubfolders method :: ", null);
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->getsubfolders()", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
        }


        /// <summary>
        /// Returns true when a folder's items should not be read: its class is excluded or empty,
        /// its item type is switched off, or in demo mode that type's limit is done. A null folder
        /// gives false. Classes other than contact, appointment, birthday and task fall under the
        /// mail setting. In demo mode it also recomputes m_IsAllDemoLimitCompleted, which
        /// Getsubfolders reads to stop the walk.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckFolderLimitExceeds(Folder p_objFolder)
        {
            bool IsPropagate = false;
            try
            {
                if (p_objFolder != null)
                {
                    if (p_objFolder.FolderClass == "IPF.Configuration" || p_objFolder.FolderClass == "IPF.Journal"
                        || p_objFolder.FolderClass == "IPF.Files" || p_objFolder.FolderClass == "IPF.StickyNote"
                        || p_objFolder.FolderClass == "IPF.Contact.MOC.ImContactList" || p_objFolder.FolderClass == "IPF.Contact.GalContacts"
                        || p_objFolder.FolderClass == "IPF.Contact.RecipientCache" || p_objFolder.FolderClass == "IPF.Contact.MOC.QuickContacts"
                        || p_objFolder.FolderClass == "" || p_objFolder.FolderClass == null)
                    {
                        // Excluded classes return at once, so m_IsAllDemoLimitCompleted is not
                        // recomputed for them.
                        return IsPropagate = true;
                    }

                    if (p_objFolder.FolderClass == "IPF.Contact")
                    {
                        if (m_Contacts == false)
                        {
                            IsPropagate = true;
                        }
                        else if ((m_IsDemo && m_IsContactComplete))
                        {

                            IsPropagate = true;
                        }

                    }
                    else if (p_objFolder.FolderClass == "IPF.Appointment" || p_objFolder.FolderClass == "IPF.Appointment.Birthday")
                    {
                        if (m_Calendar == false)
                        {
                            IsPropagate = true;
                        }
                        else if ((m_IsDemo && m_IsCalCompelte))
                        {

                            IsPropagate = true;
                        }

                    }
                    else if (p_objFolder.FolderClass == "IPF.Task")
                    {
                        if (m_Tasks == false)
                        {
                            IsPropagate = true;
                        }
                        else if ((m_IsDemo && m_IsTaskComplete))
                        {

                            IsPropagate = true;
                        }
                    }
                    else
                    {
                        if (m_Mails == false)
                        {
                            IsPropagate = true;
                        }
                        else if ((m_IsDemo && m_IsMailComplete))
                        {

                            IsPropagate = true;
                        }

                    }



                    if (m_IsDemo)
                    {
                        // Example: in demo mode with mails and calendar on and contacts and tasks
                        // off, the flag becomes true once both m_IsMailComplete and
                        // m_IsCalCompelte are true.
                        if ((((m_Mails == true && m_IsMailComplete == true) || (m_Mails == false)) && ((m_Calendar == true && m_IsCalCompelte == true) || (m_Calendar == false)) && ((m_Contacts == true && m_IsContactComplete == true) || (m_Contacts == false)) && ((m_Tasks == true && m_IsTaskComplete == true) || (m_Tasks == false))))
                        {
                            m_IsAllDemoLimitCompleted = true;
                        }
                        else
                        {
                            m_IsAllDemoLimitCompleted = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->CheckDemoLimitExceeds()", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            // After an exception, whatever the flag held when it was thrown is returned.
            return IsPropagate;
        }

        /// <summary>
        /// Builds the date filter for a folder from the download settings. The out flag is set to
        /// true only when a full range is given. No filter is applied when the folder class is
        /// empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SearchFilter.SearchFilterCollection GetDateFilter(Folder p_objFolder, ref bool p_ApplyDateFilter)
        {
            // The result stays null, and the ref flag is left as it was, whenever no full range is
            // found.
            SearchFilter.SearchFilterCollection filterCollection = null;
            PropertyDefinitionBase ToGreaterThanOrEqualDateTime = null;
            PropertyDefinitionBase ToLassThanDateTime = null;
            try
            {
                if (m_downloadParams != null && !string.IsNullOrEmpty(p_objFolder.FolderClass))
                {

                    switch (p_objFolder.FolderClass)
                    {
                        case "IPF.Task":
                            ToGreaterThanOrEqualDateTime = TaskSchema.StartDate;
                            ToLassThanDateTime = TaskSchema.StartDate;
                            // Both task bounds must differ from DateTime.MinValue and
                            // DateTime.MaxValue, or no task filter is built.
                            if (DateTime.MinValue != m_downloadParams.m_objGetParams.ObjectFilter.ObjDateTaskFrom && DateTime.MaxValue != m_downloadParams.m_objGetParams.ObjectFilter.ObjDateTaskFrom && DateTime.MinValue != m_downloadParams.m_objGetParams.ObjectFilter.ObjDateTaskTo && DateTime.MaxValue != m_downloadParams.m_objGetParams.ObjectFilter.ObjDateTaskTo)
                            {
                                DateTime ldtfrom = m_downloadParams.m_objGetParams.ObjectFilter.ObjDateTaskFrom.Date;

                                DateTime ldtto = m_downloadParams.m_objGetParams.ObjectFilter.ObjDateTaskTo.Date;
                                // Example: a To value of day D at 14:30 is cut to D 00:00 and
                                // moved to D+1 00:00. So every task starting at any time on day D
                                // passes the "less than" test.
                                DateTime ldto = ldtto.AddDays(1);


                                SearchFilter.IsGreaterThanOrEqualTo objDateGreaterFrom = new SearchFilter.IsGreaterThanOrEqualTo(ToGreaterThanOrEqualDateTime, ldtfrom);
                                SearchFilter.IsLessThan objDateLesserTo = new SearchFilter.IsLessThan(ToLassThanDateTime, ldto);
                                filterCollection = new SearchFilter.SearchFilterCollection(
                                              LogicalOperator.And,
                                              new SearchFilter[] { objDateGreaterFrom, objDateLesserTo });
                                p_ApplyDateFilter = true;
                            }
                            break;
                        case "IPF.Appointment":
                        case "IPF.Appointment.Birthday":
                            ToGreaterThanOrEqualDateTime = AppointmentSchema.Start;
                            ToLassThanDateTime = AppointmentSchema.Start;
                            // Birthday folders share the appointment settings, and the filter
                            // applies to the appointment start.
                            if (DateTime.MinValue != m_downloadParams.m_objGetParams.ObjectFilter.ObjDateCalFrom && DateTime.MaxValue != m_downloadParams.m_objGetParams.ObjectFilter.ObjDateCalFrom && DateTime.MinValue != m_downloadParams.m_objGetParams.ObjectFilter.ObjDateCalTo && DateTime.MaxValue != m_downloadParams.m_objGetParams.ObjectFilter.ObjDateCalTo)
                            {
                                DateTime ldtfrom = m_downloadParams.m_objGetParams.ObjectFilter.ObjDateCalFrom.Date;
                                DateTime ldtto = m_downloadParams.m_objGetParams.ObjectFilter.ObjDateCalTo.Date;
                                DateTime ldto = ldtto.AddDays(1);
                                SearchFilter.IsGreaterThanOrEqualTo objDateGreaterFrom = new SearchFilter.IsGreaterThanOrEqualTo(ToGreaterThanOrEqualDateTime, ldtfrom);
                                SearchFilter.IsLessThan objDateLesserTo = new SearchFilter.IsLessThan(ToLassThanDateTime, ldto);
                                filterCollection = new SearchFilter.SearchFilterCollection(
                                              LogicalOperator.And,
                                              new SearchFilter[] { objDateGreaterFrom, objDateLesserTo });

                                p_ApplyDateFilter = true;
                            }
                            break;
                        default:
                            ToGreaterThanOrEqualDateTime = ItemSchema.DateTimeReceived;
                            ToLassThanDateTime = ItemSchema.DateTimeReceived;
                            // Mail and all other classes use the string dates, which are compared
                            // with DateTime.MinValue and DateTime.MaxValue converted to text.
                            if (!string.IsNullOrEmpty(m_downloadParams.FromFilterDate) && !string.IsNullOrEmpty(m_downloadParams.ToFilterDate))
                            {
                                if (DateTime.MinValue.ToString() != m_downloadParams.FromFilterDate && DateTime.MaxValue.ToString() != m_downloadParams.FromFilterDate && DateTime.MinValue.ToString() != m_downloadParams.ToFilterDate && DateTime.MaxValue.ToString() != m_downloadParams.ToFilterDate)
                                {
                                    // The range runs from midnight on the "from" day up to, but
                                    // not including, midnight after the "to" day, so both whole
                                    // days are covered.
                                    SearchFilter.IsGreaterThanOrEqualTo depDateGreatherFrom = new SearchFilter.IsGreaterThanOrEqualTo(
                                            ToGreaterThanOrEqualDateTime,
                                            Convert.ToDateTime(m_downloadParams.FromFilterDate).ToString("yyyy-MM-ddT00:00:00"));

                                    SearchFilter.IsLessThan depDateLesserTo = new SearchFilter.IsLessThan(
                                            ToLassThanDateTime,
                                            Convert.ToDateTime(m_downloadParams.ToFilterDate).AddDays(1).ToString("yyyy-MM-ddT00:00:00"));
                                    // The two bounds are added separately; for task and
                                    // appointment folders they are passed as an array.
                                    filterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And);

                                    filterCollection.Add(depDateGreatherFrom);
                                    filterCollection.Add(depDateLesserTo);
                                    p_ApplyDateFilter = true;

                                }
                            }
                            break;
                    }

                }
                else
                {
                    // The flag is set to false only here, when there are no download settings or
                    // the folder class is empty.
                    p_ApplyDateFilter = false;
                }


            }
            catch (Exception exp)
            {
                // If a date string cannot be parsed, the flag has not yet been set to true, so
                // null is returned with the flag unchanged.
                ExceptionLogger.logError("Class-> " + m_ClassName + "->GetDateFilter()::  ", exp);
            }

            return filterCollection;

        }


        /// <summary>
        /// Dispatches one page of items to the reader for the folder's class. The demo limit for
        /// that type is checked first, and the page is dropped once the limit is reached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteItemList(Folder objfold, string FolderPath, List<Microsoft.Exchange.WebServices.Data.Item> itemList, FolderID SysMsgFolderID)
        {
            try
            {
                // The current folder ID and path are stored before the connection checks, so they
                // name the latest folder even when nothing is read.
                m_FolderID = objfold.Id.ToString();
                m_CurrentFolderPath = FolderPath;
                if (!CheckInternetConnection())
                {
                    m_isNetConnection_notavailable = true;
                    return;
                }
                if (m_ConnectionError)
                {
                    return;
                }
                // An empty page does nothing. This happens, for example, on a resumed page whose
                // items were all downloaded already.
                if ((itemList != null) && itemList.Count > 0)
                {

                    if (objfold.FolderClass == null)
                    {
                        if (m_IsDemo && m_IsMailComplete)
                        {
                            return;
                        }
                        ReadMails(itemList, SysMsgFolderID, FolderPath);
                    }
                    // Every class other than the four named below is read as mail.
                    if (objfold.FolderClass != "IPF.Appointment" && objfold.FolderClass != "IPF.Contact" && objfold.FolderClass != "IPF.Appointment.Birthday" && objfold.FolderClass != "IPF.Task")
                    {
                        if (m_IsDemo && m_IsMailComplete)
                        {
                            return;
                        }
                        ReadMails(itemList, SysMsgFolderID, FolderPath);
                    }
                    // Birthday folders are read with the calendar reader.
                    if (objfold.FolderClass == "IPF.Appointment" || objfold.FolderClass == "IPF.Appointment.Birthday")
                    {
                        if (m_IsDemo && m_IsCalCompelte)
                        {
                            return;
                        }
                        ReadCalendars(itemList, SysMsgFolderID, FolderPath);

                    }

                    if (objfold.FolderClass == "IPF.Contact")
                    {
                        // The contact and task limits compare item counts with m_DemoItemCount.
                        if (m_IsDemo && m_ContactCount >= m_DemoItemCount)
                        {
                            return;
                        }
                        ReadContacts(itemList, SysMsgFolderID, FolderPath);

                    }
                    if (objfold.FolderClass == "IPF.Task")
                    {
                        if (m_IsDemo && m_TaskCount >= m_DemoItemCount)
                        {
                            return;
                        }
                        ReadTasks(itemList, SysMsgFolderID, FolderPath);
                    }
                }
            }
            catch (Exception Exc)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->ExecuteItemList()::", Exc);
                ExceptionLogger.logError("Stack Trace :: " + Exc.StackTrace, null);
            }
            finally
            {

                // A full garbage collection runs after every page.
                GC.Collect();
            }
        }

        #endregion
        #region "Contacts Collection"
        /// <summary>
        /// Starts one background task per contact item, each running RunFetchContacts on its own
        /// context. At most m_MaxThreadCount tasks are counted as running at once, and the method
        /// returns only after the shared counter has dropped back to zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadContacts(List<Item> ItemResults, FolderID folderId, string p_FolderPath)
        {
            try
            {
                // m_Attachmnets is created here if absent, before any task is started.
                if (m_Attachmnets == null)
                {
                    m_Attachmnets = new Dictionary<string, AttachmentEntry>();
                }
                if (ItemResults != null)
                {
                    if (ItemResults.Count > 0)
                    {
                        ExceptionLogger.logError("Folder path ::" + p_FolderPath + "  Folder item count:: " + ItemResults.Count, null);

                        // A new event is made on each call and stored in the shared field,
                        // replacing any event from an earlier call.
                        m_ManualResetEvent = new ManualResetEvent(false);
                        for (int cnt = 0; cnt < ItemResults.Count; cnt++)
                        {
                            try
                            {
                                FetchContactsContext fetchContext = new FetchContactsContext();
                                fetchContext.reader = this;
                                // The demo check comes before the counter increment, so breaking
                                // here takes no count.
                                if (m_IsDemo && m_ContactCount >= m_DemoItemCount)
                                {
                                    break;
                                }
                                // The increment counts the task about to start. Example: with
                                // m_MaxThreadCount 4, three tasks start freely, and the fourth
                                // increment returns 4, so the loop waits for a signal and then
                                // resets the event.
                                if (Interlocked.Increment(ref m_intThreadCounter) >= m_MaxThreadCount)
                                {
                                    m_ManualResetEvent.WaitOne();
                                    m_ManualResetEvent.Reset();
                                }
                                if (!CheckInternetConnection())
                                {
                                    LastErrorCode = ErrorCode_Messages.e_NetConnection_NotAvailable;
                                    m_isNetConnection_notavailable = true;
                                    // On a lost connection only this pass's own count is taken
                                    // back, so the wait loop below still waits for the tasks
                                    // already running.
                                    Interlocked.Decrement(ref m_intThreadCounter);
                                    break;
                                }

                                fetchContext.f_objThreadData = new TheradData();
                                fetchContext.f_objThreadData.p_obj_Item = ItemResults[cnt];
                                fetchContext.f_objThreadData.folderId = folderId;
                                fetchContext.f_objThreadData.p_FolderPath = p_FolderPath;
                                fetchContext.f_objThreadData.UserID = m_UserName;
                                // The task is not awaited. The only tracking of its end is the
                                // shared counter and the event.
                                System.Threading.Tasks.Task.Factory.StartNew(new Action(fetchContext.RunFetchContacts));

                                // Once LastErrorCode reads demo limit reached, no further tasks
                                // are started.
                                if (LastErrorCode == ErrorCode_Messages.e_Demo_Limit_Reached_Item)
                                    break;
                            }
                            catch (Exception Exc)
                            {

                                ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadContacts():: Foreach::: ", Exc);
                                ExceptionLogger.logError("Stack Trace :: " + Exc.StackTrace, null);
                            }
                        }
                        // Waits on the event until the shared counter is no longer above zero. A
                        // failed wait is ignored, and the counter is checked again.
                        while (true)
                        {
                            if (m_intThreadCounter > 0)
                            {
                                try
                                {
                                    m_ManualResetEvent.WaitOne();
                                }
                                catch (Exception) { }
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {

                // Errors outside the per-item loop are logged here, and the method returns
                // normally.
                ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadContacts():: Foreach::: ", Exc);
                ExceptionLogger.logError("Stack Trace :: " + Exc.StackTrace, null);
            }


        }
        #endregion
    }
}
