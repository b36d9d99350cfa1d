/*
 * Downloads the items of Office 365 folders through Exchange Web Services. ReadMails,
 * ReadCalendars and ReadTasks each take a list of found items and start one background task per
 * item, and each task runs a Fetch method that passes the item to a Retrive method for conversion.
 * The shared counter m_intThreadCounter and the shared m_ManualResetEvent throttle the work: the
 * dispatcher claims a slot before starting a task and blocks on the event once the count reaches
 * m_MaxThreadCount. Each worker releases its slot and sets the event in its finally block, and
 * each Read method waits until the counter drains to zero. ResumeDownloading rebuilds a folder's
 * pending item list after an interrupted run. Demo mode caps each item kind through count fields
 * and completion flags that dispatchers and workers both check.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System.Data;
using System.Configuration;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.SysMessagingItems;

//Office 365 call type
using Exch = Microsoft.Exchange.WebServices.Data;

using TORTEZA.Reader.Reader2;
using TORTEZA.Reader;

namespace TORTEZA.Office365Reader
{
    internal partial class Office365MailReader : ICloudReader
    {
        #region download process
        /// <summary>
        /// Dispatches each item to FetchCalendars on its own task and returns only after every
        /// started task has released its slot. After it returns, the caller can treat the folder's
        /// calendar items as finished. Errors are logged and never thrown to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>
        /// Gets the calenders for users
        /// </summary>
        private void ReadCalendars(List<Exch.Item> ItemResults, FolderID folderId, string p_FolderPath)
        {
            try
            {
                // Created only when absent, so attachment entries already gathered for earlier
                // folders are kept.
                if (m_Attachmnets == null)
                {
                    m_Attachmnets = new Dictionary<string, AttachmentEntry>();
                }
                // A null or empty list skips everything, including the drain wait, so the method
                // returns at once.
                if (ItemResults != null && ItemResults.Count > 0)
                {
                    // The folder path and item count go to the error log as a progress record.
                    ExceptionLogger.logError("Folder path ::" + p_FolderPath + "  Folder item count:: " + ItemResults.Count, null);
                    // A fresh unsignalled event for this folder, so the first full-count wait
                    // really blocks until a worker finishes.
                    m_ManualResetEvent = new ManualResetEvent(false);
                    for (int intFolderItms = 0; intFolderItms < ItemResults.Count; intFolderItms++)
                    {
                        try
                        {
                            // In demo mode, FetchCalendars sets m_IsCalCompelte once m_CalCount
                            // reaches m_DemoItemCount; no further items are dispatched after that.
                            if (m_IsDemo == true && m_IsCalCompelte == true)
                                break;
                            // Claims a slot before the task starts. With m_MaxThreadCount 4, the
                            // fourth increment returns 4, so this thread blocks until some
                            // worker's finally sets the event. Reset then rearms the event so the
                            // next full count blocks again. The slot claimed here is not given
                            // back on waking; it belongs to the task started below.
                            if (Interlocked.Increment(ref m_intThreadCounter) >= m_MaxThreadCount)
                            {
                                m_ManualResetEvent.WaitOne();
                                m_ManualResetEvent.Reset();
                            }
                            // Connectivity is checked before every dispatch, so a lost network
                            // stops new work between items.
                            if (!CheckInternetConnection())
                            {
                                LastErrorCode = ErrorCode_Messages.NETWORK_NOT_AVAILABLE;
                                m_isNetConnection_notavailable = true;
                                // Only this pass's own count is taken back, so the drain loop
                                // after this for-loop still waits for the workers already running.
                                Interlocked.Decrement(ref m_intThreadCounter);
                                break;
                            }

                            // No task will start for this item, so the slot claimed above is
                            // released here instead of by a worker.
                            if (m_IsStop == true)
                            {
                                Interlocked.Decrement(ref m_intThreadCounter);
                                break;
                            }
                            // A new TheradData is built on each pass, so each lambda captures its
                            // own object and not a variable shared across passes.
                            TheradData f_objThreadData = new TheradData();
                            f_objThreadData.p_obj_Item = ItemResults[intFolderItms];
                            f_objThreadData.folderId = folderId;
                            f_objThreadData.p_FolderPath = p_FolderPath;
                            f_objThreadData.UserID = m_UserName;
                            // Not awaited; FetchCalendars owns releasing the slot and setting the
                            // event.
                            Task.Factory.StartNew(() => FetchCalendars(f_objThreadData));
                            // Once LastErrorCode holds the disconnection code, dispatching stops;
                            // the drain loop still waits for tasks already running.
                            if (LastErrorCode == ErrorCode_Messages.NETWORK_DISCONNECTED_EXCPETION)
                                break;
                        }
                        catch (Exception exp)
                        {
                            // An error on one item is logged and the loop moves on to the next
                            // item.
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadCalendars():: Foreach::: ", exp);
                            ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
                        }
                    }
                    // Each finished worker sets the event, which wakes this loop to recheck the
                    // counter. The loop ends only when the count reaches zero.
                    while (m_intThreadCounter > 0)
                    {
                        try
                        {
                            m_ManualResetEvent.WaitOne();
                        }
                        catch (Exception exp) { }
                    }
                }
            }
            catch (Exception exp)
            {
                // Errors outside the per-item loop are logged and the method returns normally.
                ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadCalendars()::  ", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
        }

        /// <summary>
        /// Follows the same dispatch, throttle and drain steps as ReadCalendars, but runs
        /// FetchO365Tasks on each item and uses m_IsTaskComplete as the demo stop flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>
        /// Gets the tasks for users
        /// </summary>
        private void ReadTasks(List<Exch.Item> ItemResults, FolderID folderId, string p_FolderPath)
        {
            try
            {
                if (m_Attachmnets == null)
                {
                    m_Attachmnets = new Dictionary<string, AttachmentEntry>();
                }
                if (ItemResults != null && ItemResults.Count > 0)
                {
                    ExceptionLogger.logError("Folder path ::" + p_FolderPath + "  Folder item count:: " + ItemResults.Count, null);
                    m_ManualResetEvent = new ManualResetEvent(false);
                    for (int intFolderItms = 0; intFolderItms < ItemResults.Count; intFolderItms++)
                    {
                        try
                        {
                            // m_IsTaskComplete is set by FetchO365Tasks or by
                            // f_objDownloadMail_eveTaskFound when the demo task cap is reached.
                            if (m_IsDemo == true && m_IsTaskComplete == true)
                                break;
                            if (Interlocked.Increment(ref m_intThreadCounter) >= m_MaxThreadCount)
                            {
                                m_ManualResetEvent.WaitOne();
                                m_ManualResetEvent.Reset();
                            }
                            if (!CheckInternetConnection())
                            {
                                LastErrorCode = ErrorCode_Messages.NETWORK_NOT_AVAILABLE;
                                m_isNetConnection_notavailable = true;
                                // Gives back the slot taken above, since no task is started for
                                // this item.
                                Interlocked.Decrement(ref m_intThreadCounter);
                                break;
                            }

                            if (m_IsStop == true)
                            {
                                Interlocked.Decrement(ref m_intThreadCounter);
                                break;
                            }
                            TheradData f_objThreadData = new TheradData();
                            f_objThreadData.p_obj_Item = ItemResults[intFolderItms];
                            f_objThreadData.folderId = folderId;
                            f_objThreadData.p_FolderPath = p_FolderPath;
                            f_objThreadData.UserID = m_UserName;
                            // FetchO365Tasks releases this slot in its finally block.
                            Task.Factory.StartNew(() => FetchO365Tasks(f_objThreadData));
                            if (LastErrorCode == ErrorCode_Messages.NETWORK_DISCONNECTED_EXCPETION)
                                break;
                        }
                        catch (Exception exp)
                        {
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadTasks():: Foreach::: ", exp);
                            ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
                        }
                    }
                    // Waits until every task started above has decremented the counter.
                    while (m_intThreadCounter > 0)
                    {
                        try
                        {
                            m_ManualResetEvent.WaitOne();
                        }
                        catch (Exception exp) { }
                    }
                }
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadTasks():: Foreach::: ", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
        }

        /// <summary>
        /// Returns the items of a folder that an interrupted run did not reach. The folder's saved
        /// id list is read from m_ItemIdList_To_Resume, and the server is asked, in pages of 1000,
        /// for items that pass the optional date range and have an id greater than the largest
        /// saved id. Any result whose id is already saved is dropped. The result is null if the
        /// folder has no saved entry, and an empty list if the saved list is empty or a date cannot
        /// be parsed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<Exch.Item> ResumeDownloading(Exch.Folder p_O365FolderObj)
        {
            Exch.FindItemsResults<Exch.Item> FindMailResults = null;
            List<Exch.Item> ItemResults = null;
            try
            {
                // Throws KeyNotFoundException when the folder id has no entry. The outer catch
                // then returns null, because ItemResults has not been assigned yet.
                List<string> ids = m_ItemIdList_To_Resume[p_O365FolderObj.Id.ToString()];
                Boolean morePageAvailable = true;

                // Offset starts at 0 and advances by the page size after each page that reports
                // more items.
                int pagesize = 1000;
                int pageOffset = 0;

                Exch.ItemView viewitm = new Exch.ItemView(pagesize, pageOffset);
                ItemResults = new List<Exch.Item>();
                Exch.SearchFilter.SearchFilterCollection objfilter = new Exch.SearchFilter.SearchFilterCollection(Exch.LogicalOperator.And);
                Exch.SearchFilter isGreater_than_filter_by_ReceiveDate = null;
                Exch.SearchFilter isLess_than_filter_by_ReceiveDate = null;
                // DateTime.MinValue.ToString() and MaxValue.ToString() use the current culture, so
                // the sentinel check matches only values written in that same format.
                if (m_downloadParams != null && !string.IsNullOrEmpty(m_downloadParams.FromFilterDate) && !string.IsNullOrEmpty(m_downloadParams.ToFilterDate) && (DateTime.MinValue.ToString() != m_downloadParams.FromFilterDate
                && (DateTime.MaxValue.ToString() != m_downloadParams.FromFilterDate
                && (DateTime.MinValue.ToString() != m_downloadParams.ToFilterDate
                && DateTime.MaxValue.ToString() != m_downloadParams.ToFilterDate))))
                {
                    Exch.PropertyDefinitionBase isGreater_than_filter_by_ReceiveDate_pid = Exch.ItemSchema.DateTimeReceived;
                    Exch.PropertyDefinitionBase isLess_than_filter_by_ReceiveDate_pid = Exch.ItemSchema.DateTimeReceived;
                    // The range covers whole days: from midnight on the From date up to, but not
                    // including, midnight after the To date. The filter is built only when both
                    // dates are set and neither is DateTime.MinValue or MaxValue as text.
                    isGreater_than_filter_by_ReceiveDate = new Exch.SearchFilter.IsGreaterThanOrEqualTo(isGreater_than_filter_by_ReceiveDate_pid, Convert.ToDateTime(m_downloadParams.FromFilterDate).ToString("yyyy-MM-ddT00:00:00"));
                    // Convert.ToDateTime parses with the current culture. For example, a To date
                    // of the 5th becomes the bound "less than midnight on the 6th". An unparsable
                    // date throws into the outer catch, which returns the still empty list.
                    isLess_than_filter_by_ReceiveDate = new Exch.SearchFilter.IsLessThan(isLess_than_filter_by_ReceiveDate_pid, Convert.ToDateTime(m_downloadParams.ToFilterDate).AddDays(1).ToString("yyyy-MM-ddT00:00:00"));
                    objfilter.Add(isGreater_than_filter_by_ReceiveDate);
                    objfilter.Add(isLess_than_filter_by_ReceiveDate);
                }

                // Sorted with the default string comparer, so the last element is the largest id
                // under that ordering. An empty list makes the index below throw, and the outer
                // catch returns an empty ItemResults.
                ids = ids.OrderBy(t => t).ToList();
                Exch.PropertyDefinitionBase isgreatfilter_by_Id_itemurn_pid = Exch.ItemSchema.Id;

                // The collection uses And, so an item must pass the date range when one is set and
                // also have an id above the largest saved id.
                Exch.SearchFilter isgreatfilter_by_Id_filterid = new Exch.SearchFilter.IsGreaterThan(isgreatfilter_by_Id_itemurn_pid, ids[ids.Count - 1]);
                objfilter.Add(isgreatfilter_by_Id_filterid);
                while (morePageAvailable == true)
                {
                    try
                    {
                        // The filter collection built above (date range and saved ids) goes with
                        // the view, so every page comes back filtered.
                        FindMailResults = p_O365FolderObj.FindItems(objfilter, viewitm);

                        // if it is already added then skip that id
                        // else add it into the item collection 
                        ItemResults.AddRange(FindMailResults.Items.ToList().Where(l => !ids.Contains(l.Id.ToString())).ToList());

                        // MoreAvailable drives the loop. With pagesize 1000, the second request
                        // starts at offset 1000 and the third at 2000.
                        morePageAvailable = FindMailResults.MoreAvailable;
                        if (morePageAvailable)
                            viewitm.Offset += pagesize;
                        // The page result is dropped once its items are copied, so only
                        // ItemResults holds them.
                        FindMailResults = null;

                    }
                    catch (Exception exp)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + " resumeDownloading():While reading list of folder ids in resume ", exp);
                        ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
                        // A lost connection ends paging and is flagged. Any other error ends it
                        // too, rather than requesting the same page again forever.
                        if (IsConnectionDisconnectedExcpetion(exp))
                        {
                            m_ConnectionError = true;
                        }
                        break;
                    }
                }
                // Items gathered from pages read before a failure are still returned.
                return ItemResults;
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->ResumeDownloading()::  ", exp);
            }
            // Reached only from the outer catch: null if the lookup failed, otherwise the list as
            // filled so far.
            return ItemResults;
        }

        /// <summary>
        /// Sets the local folder type from the EWS folder class by exact, case-sensitive match.
        /// Only "IPF.NOTE" and "IPF.Note" are listed for mail. A null class or any class not
        /// listed, such as a task subclass, falls to default and is treated as mail. Subclasses
        /// such as the birthday calendar must be listed on their own to get a non-mail type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFolderType(ref Folder objSysMSgFolder, Exch.Folder objfold)
        {
            try
            {
                switch (objfold.FolderClass)
                {
                    case "IPF.NOTE":
                    case "IPF.Note":
                        objSysMSgFolder.m_FolderType = FolderType.ecMail;
                        break;
                    case "IPF.Appointment":
                        objSysMSgFolder.m_FolderType = FolderType.ecCalendar;
                        break;
                    case "IPF.Contact":
                        objSysMSgFolder.m_FolderType = FolderType.ecContacts;
                        break;
                    // The configuration class and the listed contact subclasses map to
                    // ecOtherFolder, not ecContacts, so their items are not read as contacts.
                    case "IPF.Configuration":
                        objSysMSgFolder.m_FolderType = FolderType.ecOtherFolder;
                        break;
                    case "IPF.Contact.MOC.QuickContacts":
                        objSysMSgFolder.m_FolderType = FolderType.ecOtherFolder;
                        break;
                    case "IPF.Contact.MOC.ImContactList":
                        objSysMSgFolder.m_FolderType = FolderType.ecOtherFolder;
                        break;
                    case "IPF.Contact.GalContacts":
                        objSysMSgFolder.m_FolderType = FolderType.ecOtherFolder;
                        break;
                    case "IPF.Contact.RecipientCache":
                        objSysMSgFolder.m_FolderType = FolderType.ecOtherFolder;
                        break;
                    case "IPF.Journal":
                        objSysMSgFolder.m_FolderType = FolderType.ecJournal;
                        break;
                    case "IPF.StickyNote":
                        objSysMSgFolder.m_FolderType = FolderType.ecNote;
                        break;
                    case "IPF.Appointment.Birthday":
                        objSysMSgFolder.m_FolderType = FolderType.ecCalendar;
                        break;
                    case "IPF.Task":
                        objSysMSgFolder.m_FolderType = FolderType.ecTask;
                        break;
                    default:
                        objSysMSgFolder.m_FolderType = FolderType.ecMail;
                        break;
                }
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->SetFolderType()", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
        }

        /// <summary>
        /// Reports progress through updatePercentageHandler as completed folders over total
        /// folders, times 100, converted to int. Nothing is reported while either count is zero,
        /// which also keeps the division from running on a zero folder count. Any exception,
        /// including one thrown by the handler, is swallowed, so progress reporting never disturbs
        /// the download.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void calculatePercentage()
        {
            try
            {
                if (m_FolderCompltedCNT != 0 && m_Foldercount != 0)
                {
                    int percentage = Convert.ToInt32((m_FolderCompltedCNT / m_Foldercount) * 100);

                    if (updatePercentageHandler != null)
                        updatePercentageHandler(percentage);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Counts a found task and forwards it to taskFoundHandler. The count rises even when no
        /// handler is attached. In demo mode, once m_TaskCount reaches m_DemoItemCount, the task is
        /// dropped and m_IsTaskComplete is set, which makes ReadTasks stop dispatching.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void f_objDownloadMail_eveTaskFound(TaskItem p_objTask)
        {
            try
            {
                if (m_IsDemo == true)
                {
                    if (m_TaskCount >= m_DemoItemCount)
                    {
                        m_IsTaskComplete = true;
                        return;
                    }
                }
                m_TaskCount = m_TaskCount + 1;
                if (taskFoundHandler != null)
                {
                    taskFoundHandler(p_objTask);
                }
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->f_objDownloadMail_eveTaskFound()::  ", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
        }

        /// <summary>
        /// Turns LastErrorCode into its int value and a user message, and returns that value. Any
        /// code not listed in the switch yields 0 and leaves ErrorMsg null. Each message begins
        /// with a space, so it can be appended directly to other text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetLastErrorCode(out string ErrorMsg)
        {
            ErrorMsg = null;
            int intErrorCode = 0;
            try
            {
                switch (LastErrorCode)
                {
                    case ErrorCode_Messages.DOWNLOAD_SUCESSFULL:
                        ErrorMsg = " Download completed successfully.";
                        intErrorCode = (int)ErrorCode_Messages.DOWNLOAD_SUCESSFULL;
                        break;
                    case ErrorCode_Messages.USERNAME_PASSWORD_WRONG:
                        ErrorMsg = " Incorrect password or Username entered. Please try again.";
                        intErrorCode = (int)ErrorCode_Messages.USERNAME_PASSWORD_WRONG;
                        break;
                    case ErrorCode_Messages.EXTRACTION_FORCESTOP:
                        ErrorMsg = " Downloading stopped forcefully.";
                        intErrorCode = (int)ErrorCode_Messages.EXTRACTION_FORCESTOP;
                        break;
                    case ErrorCode_Messages.NETWORK_NOT_AVAILABLE:
                        ErrorMsg = " Network not available.";
                        intErrorCode = (int)ErrorCode_Messages.NETWORK_NOT_AVAILABLE;
                        break;
                    case ErrorCode_Messages.NETWORK_DISCONNECTED_EXCPETION:
                        ErrorMsg = " Network disconnected.";
                        intErrorCode = (int)ErrorCode_Messages.NETWORK_DISCONNECTED_EXCPETION;
                        break;
                    case ErrorCode_Messages.UNKNOWN_ERROR:
                        ErrorMsg = " Unknown error.";
                        intErrorCode = (int)ErrorCode_Messages.UNKNOWN_ERROR;
                        break;
                }

            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->GetLastErrorCode()", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
            return intErrorCode;
        }

        /// <summary>
        /// Matches on the exception's full type name text, so only exceptions whose type name
        /// contains the EWS ServiceRequestException name count as a lost connection. A match also
        /// sets m_ConnectionError, so callers get the flag without setting it themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsConnectionDisconnectedExcpetion(Exception ex)
        {
            if (ex.GetType().ToString().Contains("Microsoft.Exchange.WebServices.Data.ServiceRequestException"))
            {
                m_ConnectionError = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dispatches mail items with Parallel.ForEach over the item indexes instead of a plain
        /// loop. Each iteration claims a slot and starts a task running FetchO365Mails, and the
        /// method then drains like the other Read methods. There is no demo check in the
        /// dispatcher; the mail cap is enforced inside FetchO365Mails. GC.Collect runs on every
        /// exit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadMails(List<Exch.Item> ItemResults, FolderID folderId, string p_FolderPath)
        {
            try
            {
                if (m_Attachmnets == null)
                {
                    m_Attachmnets = new Dictionary<string, AttachmentEntry>();
                }

                if (ItemResults != null && ItemResults.Count > 0)
                {
                    // Replaced for each non-empty list, so waits start unsignalled.
                    m_ManualResetEvent = new ManualResetEvent(false);
                    /*
                        * Parallel Processing for Mail fetching
                    */

                    // set max degree of parallelism
                    ParallelOptions optionsPar = new ParallelOptions { MaxDegreeOfParallelism = m_MaxThreadCount };

                    // Execute the loop
                    System.Threading.Tasks.Parallel.ForEach(System.Linq.Enumerable.Range(0, ItemResults.Count), optionsPar, (f_TmpCounter, loopState) =>
                    {
                        try
                        {
                            // Stop keeps new iterations from starting, but the current one carries
                            // on and still dispatches its item.
                            if (m_IsStop == true)
                            {
                                loopState.Stop();
                            }
                            // Several iterations can block here at once. Because the event is a
                            // ManualResetEvent, one Set releases every waiter before the following
                            // Reset.
                            if (Interlocked.Increment(ref m_intThreadCounter) >= m_MaxThreadCount)
                            {
                                m_ManualResetEvent.WaitOne();
                                m_ManualResetEvent.Reset();
                            }

                            //Added for catching internet disconnected event
                            if (!CheckInternetConnection())
                            {
                                // Records the network loss, gives back this iteration's slot and
                                // stops further iterations before anything is dispatched.
                                LastErrorCode = ErrorCode_Messages.NETWORK_NOT_AVAILABLE;
                                m_isNetConnection_notavailable = true;
                                Interlocked.Decrement(ref m_intThreadCounter);
                                loopState.Stop();
                                return;
                            }
                            // Each iteration builds its own TheradData, so parallel iterations
                            // never share one object.
                            TheradData f_objThreadData = new TheradData();
                            f_objThreadData.p_obj_Item = ItemResults[f_TmpCounter];
                            f_objThreadData.folderId = folderId;
                            f_objThreadData.p_FolderPath = p_FolderPath;
                            f_objThreadData.UserID = m_UserName;
                            // After its fetch, a task that sees the disconnection code stops the
                            // loop so no further iterations start.
                            Task.Factory.StartNew(() =>
                            {
                                {
                                    FetchO365Mails(f_objThreadData);
                                    if (LastErrorCode == ErrorCode_Messages.NETWORK_DISCONNECTED_EXCPETION)
                                    {
                                        loopState.Stop();
                                    }
                                }
                            });
                        }
                        catch (Exception exp)
                        {
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->readItems():: Foreach::: ", exp);
                            ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
                        }
                    });///// Code ends for Parallel Processing

                    // Waits until every task started by the loop has released its slot.
                    while (m_intThreadCounter > 0)
                    {
                        try
                        {
                            m_ManualResetEvent.WaitOne();
                        }
                        catch (Exception exp) { }
                    }
                }
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->readItems()::  ", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
            finally
            {
                // Runs even for an empty list or after an error.
                GC.Collect();
            }
        }

        /// <summary>
        /// Worker for one contact item, taking object so it fits a thread or task start. Runtime
        /// type names decide the path: ContactGroup goes to RetriveContactgroup, and any other type
        /// except the base Item goes to RetriveContact. A plain Item is skipped. A stop request or
        /// a reached demo cap returns early, and the slot is still released by the finally block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void FetchContacts(object p_threadData)
        {
            TheradData f_objThreadData = (TheradData)p_threadData;
            try
            {
                if (m_IsStop == true)
                {
                    return;
                }
                Exch.Item itmOutlook = f_objThreadData.p_obj_Item;
                string p_FolderPath = f_objThreadData.p_FolderPath;
                FolderID folderId = f_objThreadData.folderId;
                string username = f_objThreadData.UserID;
                if (m_IsDemo == true)
                {
                    // In demo mode, m_IsContactComplete is set once m_ContactCount reaches
                    // m_DemoItemCount.
                    if (m_ContactCount >= m_DemoItemCount)
                    {
                        m_IsContactComplete = true;
                        return;
                    }
                }
                // Types are compared by simple name text, so a subtype with another name takes the
                // RetriveContact path.
                if (itmOutlook.GetType().Name == "ContactGroup")
                {
                    RetriveContactgroup(itmOutlook, folderId, p_FolderPath, m_objExchangeService, username);
                }
                else if (itmOutlook.GetType().Name != "Item")
                {
                    RetriveContact(itmOutlook, folderId, p_FolderPath, m_objExchangeService, username);
                }
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->FetchContacts()::  ", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
            finally
            {
                // The decrement comes before Set. When the event wakes the drain loop, the loop
                // must already see the lower count, or it would go back to waiting on a finished
                // worker.
                Interlocked.Decrement(ref m_intThreadCounter);
                m_ManualResetEvent.Set();
            }
        }
        #endregion

        /// <summary>
        /// Counts a found contact and routes it by runtime type name to the distribution-list or
        /// contact handler. An item matching neither name is still counted. This method has no try
        /// block, so a handler's exception reaches whoever raised the event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void f_objDownloadMail_eveContactfound(object P_ContactItem)
        {
            if (m_IsDemo == true)
            {
                if (m_ContactCount >= m_DemoItemCount)
                {
                    m_IsContactComplete = true;
                    return;
                }
            }
            m_ContactCount++;
            if (P_ContactItem.GetType().Name == "DistListItem")
            {
                if (distributionListFoundHandler != null)
                {
                    distributionListFoundHandler((DistListItem)P_ContactItem);
                }
            }
            else if (P_ContactItem.GetType().Name == "ContactItem")
            {
                if (contactFoundHandler != null)
                {
                    contactFoundHandler((ContactItem)P_ContactItem);
                }
            }
        }

        /// <summary>
        /// Worker for one calendar item. Unlike the task and contact workers, it passes every item
        /// to RetriveO365Appointment without checking the item's type. A reached demo cap sets
        /// m_IsCalCompelte and returns, and the slot is still released.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FetchCalendars(object p_ThreadData)
        {
            TheradData f_objThreadData = (TheradData)p_ThreadData;
            DownloadO365Mails objO365Mails = null;
            try
            {
                if (m_IsDemo == true)
                {
                    // m_CalCount is compared here but not increased in this method.
                    if (m_CalCount >= m_DemoItemCount)
                    {
                        m_IsCalCompelte = true;
                        return;
                    }
                }

                Exch.Item itmOutlook = f_objThreadData.p_obj_Item;
                string p_FolderPath = f_objThreadData.p_FolderPath;
                FolderID folderId = f_objThreadData.folderId;
                string username = f_objThreadData.UserID;

                RetriveO365Appointment(itmOutlook, folderId, p_FolderPath, m_objExchangeService, username);
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->FetchCalendars()::  ", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
            finally
            {
                if (objO365Mails != null)
                {
                    objO365Mails.eventUpdateDownloadedItemsID -= new DownloadO365Mails.UpdateDownloadedItemsID(_eventO365ItemStatus);
                    objO365Mails.eventUpdateAttachmentEntry -= new DownloadO365Mails.UpdateAttachmentEntry(_eventUpdateAttachmentEntry);
                }
                // Releases the slot claimed by ReadCalendars, whether the method finished,
                // returned early for demo or failed.
                Interlocked.Decrement(ref m_intThreadCounter);
                m_ManualResetEvent.Set();
            }
        }

        /// <summary>
        /// Worker for one task item. Base Item instances are skipped, and other types go to
        /// RetriveO365Task. In demo mode, reaching m_DemoItemCount sets m_IsTaskComplete, which
        /// ReadTasks checks before each dispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FetchO365Tasks(object p_ThreadData)
        {
            TheradData f_objThreadData = (TheradData)p_ThreadData;
            DownloadO365Mails objO365Mails = null;
            try
            {
                if (m_IsDemo == true)
                {
                    if (m_TaskCount >= m_DemoItemCount)
                    {
                        m_IsTaskComplete = true;
                        return;
                    }
                }

                Exch.Item itmOutlook = f_objThreadData.p_obj_Item;
                string p_FolderPath = f_objThreadData.p_FolderPath;
                FolderID folderId = f_objThreadData.folderId;
                string username = f_objThreadData.UserID;

                if (itmOutlook.GetType().Name != "Item")
                {
                    RetriveO365Task(itmOutlook, folderId, p_FolderPath, m_objExchangeService, username);
                }
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->FetchO365Tasks()::  ", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
            finally
            {
                if (objO365Mails != null)
                {
                    objO365Mails.eventUpdateDownloadedItemsID -= new DownloadO365Mails.UpdateDownloadedItemsID(_eventO365ItemStatus);
                    objO365Mails.eventUpdateAttachmentEntry -= new DownloadO365Mails.UpdateAttachmentEntry(_eventUpdateAttachmentEntry);
                }
                // Releases the slot claimed by ReadTasks on every exit path.
                Interlocked.Decrement(ref m_intThreadCounter);
                m_ManualResetEvent.Set();
            }
        }

        /// <summary>
        /// Worker for one mail item. Its demo cap uses m_DemoMailCount, which is separate from the
        /// m_DemoItemCount used by the other item kinds. RetriveO365MailValues receives no service
        /// argument, unlike the other Retrive calls. The finally block clears locals and releases
        /// the slot claimed in ReadMails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FetchO365Mails(object p_ThreadData)
        {
            TheradData f_objThreadData = (TheradData)p_ThreadData;
            DownloadO365Mails objO365Mails = null;
            Exch.Item itmOutlook = null;
            string p_FolderPath = null;
            FolderID folderId = null;
            string username = null;
            try
            {
                if (m_IsDemo == true)
                {
                    // Reaching the mail cap sets m_IsMailComplete and returns before any item data
                    // is read.
                    if (m_MailCount >= m_DemoMailCount)
                    {
                        m_IsMailComplete = true;
                        return;
                    }
                }
                itmOutlook = f_objThreadData.p_obj_Item;
                folderId = f_objThreadData.folderId;
                p_FolderPath = f_objThreadData.p_FolderPath;
                username = f_objThreadData.UserID;
                RetriveO365MailValues(itmOutlook, folderId, p_FolderPath, username);
            }
            catch (Exception exp)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->fetchO365Mails()::  ", exp);
                ExceptionLogger.logError("Stack Trace :: " + exp.StackTrace, null);
            }
            finally
            {
                if (objO365Mails != null)
                {
                    objO365Mails.eventMail -= new DownloadO365Mails.MailFound(f_objDownloadMail_eGetMail);
                    objO365Mails.eventUpdateDownloadedItemsID -= new DownloadO365Mails.UpdateDownloadedItemsID(_eventO365ItemStatus);
                    objO365Mails.eventUpdateAttachmentEntry -= new DownloadO365Mails.UpdateAttachmentEntry(_eventUpdateAttachmentEntry);
                }
                // The references to the item and its data are cleared before the slot is released.
                itmOutlook = null;
                p_FolderPath = null;
                folderId = null;
                username = null;
                objO365Mails = null;
                f_objThreadData = null;
                // The slot is released last, after cleanup, so ReadMails finishes only after this
                // worker's work is fully done.
                Interlocked.Decrement(ref m_intThreadCounter);
                m_ManualResetEvent.Set();
            }
        }
    }
}
