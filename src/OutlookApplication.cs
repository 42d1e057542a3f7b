/*
 * Tracks Outlook's explorer and inspector windows and records sent and received mail as history,
 * and accepted meetings from other organizers as activities, through the add-in's services. The
 * constructor stores Outlook's COM objects in static fields, wraps the explorers already open and
 * subscribes to application events. Folder item events and the Inbox folder-id list that
 * MailItemData depends on are set up only after MAPI logon. The send, new-mail and item-add
 * handlers copy each message into a MailItemData on Outlook's thread, then pass it to async
 * methods that look up matching contacts and call AddHistory without holding Outlook up. A
 * one-minute memory cache keyed by EntryID stops a message seen by both the new-mail and the Inbox
 * item-add events from being recorded twice.
 */
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ActOutlookAddIn
{
	using ActOutlookAddIn.Services;
	using System.Runtime.Caching;
	using System.Runtime.InteropServices;
	using Exception = System.Exception;

	// ubiquitous services provided by the add-in
	public partial class OutlookApplication
    {
		#region Data Members

		private const string LOG_SOURCE = nameof(OutlookApplication);
        /// <summary>
        /// Resolved once, when the type is first used, so the log service must already be
        /// registered in ServiceContainer by then.
        /// </summary>
        private static readonly ILogSupport _log = ServiceContainer.Current.Get<ILogSupport>();

        /// <summary>
        /// These static fields are shared by every instance, by MailItemData and by the static
        /// helpers; each constructor call overwrites them.
        /// </summary>
        internal static Microsoft.Office.Interop.Outlook.Application m_Application = null;
        internal static Microsoft.Office.Interop.Outlook.NameSpace m_Session = null;
        internal static Microsoft.Office.Interop.Outlook.Explorers m_Explorers = null;
        /// <summary>
        /// Wrapper lists for open windows: entries are added by the New* handlers and removed when
        /// a wrapper raises Close.
        /// </summary>
        internal static List<OutlookExplorer> m_ExplorerWindows = null;
        internal static Microsoft.Office.Interop.Outlook.Inspectors m_Inspectors = null;
        internal static List<OutlookInspector> m_InspectorWindows = null;
        internal static Microsoft.Office.Interop.Outlook.Items m_InboxFolderItems = null;
        internal static Microsoft.Office.Interop.Outlook.Items m_SentFolderItems = null;
        /// <summary>
        /// EntryIDs of the Inbox and of every mail-type folder beneath it, filled by HookEvents;
        /// MailItemData looks up a message's parent folder here to classify it.
        /// </summary>
        internal static List<string> m_InboxFolderTreeIds = null;
        internal static List<string> m_SentFolderTreeIds = null;
        internal static string m_OutboxFolderId = null;

        /// <summary>
        /// Kept in a field like the other Items collections, so the ItemAdd subscription made in
        /// HookEvents stays attached.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Items m_CalendarItems = null;
        /// <summary>
        /// Address of the session's current user, captured once; AddInsertedAppointmentToActivity
        /// compares meeting organizers against it by exact string equality.
        /// </summary>
        private readonly string _activeEmail;

		/// <summary>
		/// Sliding expiration: an EntryID stays cached until a minute passes without the entry
		/// being accessed.
		/// </summary>
		private static readonly CacheItemPolicy EmailEntryIdCacheEvictionPolicy = new CacheItemPolicy() { SlidingExpiration = TimeSpan.FromMinutes(1) };
		/// <summary>
		/// Keys are mail EntryIDs; the values are weak Outlook references that only serve as
		/// placeholders, so that AddOrGetExisting can detect a repeat.
		/// </summary>
		private static readonly MemoryCache EmailEntryIdCache = new MemoryCache("HandledMailItemEntryIds");

		#endregion

		#region Construction

		/// <summary>
		/// Keeps Outlook's application, session and window collections, wraps the explorers that are
		/// already open and subscribes to the application's events. The folders are hooked once MAPI
		/// logon completes.
		/// </summary>
		public OutlookApplication(Microsoft.Office.Interop.Outlook.Application application)
		{
			m_Application = application;
			m_Session = m_Application.Session;
			m_Explorers = m_Application.Explorers;
			m_Inspectors = m_Application.Inspectors;
			m_ExplorerWindows = new List<OutlookExplorer>();
			m_InspectorWindows = new List<OutlookInspector>();
			_activeEmail = m_Session.CurrentUser.AddressEntry.Address;

			// Explorers open before the NewExplorer subscription below are passed to the handler
			// directly, so they are tracked too.
			foreach (Microsoft.Office.Interop.Outlook.Explorer explorer in m_Explorers)
				OutlookApplication_NewExplorer(explorer);

			// The interop Application exposes Quit and other names both as methods and as events,
			// so its events are reached through the ApplicationEvents_11_Event interface.
			var applicationEvents = (ApplicationEvents_11_Event)m_Application;
			applicationEvents.ItemSend += OutlookApplication_ItemSend;
			applicationEvents.NewMailEx += OutlookApplication_NewMailEx;
			applicationEvents.Quit += OutlookApplication_Quit;
			applicationEvents.ItemLoad += OutlookApplication_ItemLoad;
			// Folder hooking is deferred to this event; until it fires, the Items fields and
			// folder-id lists stay null.
			applicationEvents.MAPILogonComplete += OutlookApplication_MAPILogonComplete;
			applicationEvents.OptionsPagesAdd += OutlookApplication_OptionPagesAdd;
			((ExplorersEvents_Event)m_Explorers).NewExplorer += OutlookApplication_NewExplorer;
			((InspectorsEvents_Event)m_Inspectors).NewInspector += OutlookApplication_NewInspector;
		}

		/// <summary>
		/// Keeps the Inbox, Sent Items and Calendar items, the folder trees that count as Inbox and
		/// Sent Items, and the Outbox's id; new items in the Inbox and the Calendar are handled by
		/// OutlookItems_ItemAdd.
		/// </summary>
		private void HookEvents()
		{
			var inbox = m_Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox) as Folder;
			var sentItems = m_Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail) as Folder;
			// Each Items collection is held in a field. Subscribing to a temporary Items object
			// would let its wrapper be collected, and its ItemAdd events would stop.
			m_InboxFolderItems = inbox.Items;
			m_SentFolderItems = sentItems.Items;
			m_CalendarItems = m_Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).Items;
			// Computed once at logon. A mail folder created later under the Inbox is not in the
			// list, so MailItemData classifies its messages as Sent.
			m_InboxFolderTreeIds = GetEntryIdsForFolderTree(inbox, OlItemType.olMailItem);
			m_SentFolderTreeIds = GetEntryIdsForFolderTree(sentItems, OlItemType.olMailItem);
			m_OutboxFolderId = m_Session.GetDefaultFolder(OlDefaultFolders.olFolderOutbox).EntryID;
			((ItemsEvents_Event)m_InboxFolderItems).ItemAdd += OutlookItems_ItemAdd;
			((ItemsEvents_Event)m_CalendarItems).ItemAdd += OutlookItems_ItemAdd;
		}

		#endregion

		/// <summary>
		/// Calls into Outlook on each read, so it gives whichever explorer is active at that
		/// moment.
		/// </summary>
		public static Microsoft.Office.Interop.Outlook.Explorer ActiveExplorer => m_Application.ActiveExplorer();

		// List of Field names for Contact email addresses.
		private List<string> _fields;

		/// <summary>
		/// Returns the contact email field names, fetching them from the metadata service only
		/// while no non-empty list is cached. If the status is not OK, the earlier value is
		/// returned, which is null on the first call. An empty result is stored but fetched again
		/// on the next call.
		/// </summary>
		public async Task<List<string>> EmailFields()
		{
			if (_fields != null && _fields.Count > 0)
				return _fields;

			// get email fields
			var metadataClient = ServiceContainer.Current.Get<IMetadataClient>();
			var dbFields = await metadataClient.GetContactEmailFields(AddinAPIHelper.CancellationToken);
			if (dbFields.StatusCode == HttpStatusCode.OK)
			{
				_fields = dbFields.Result.Select(f => f.name).ToList();
			}
			return _fields;
		}

		#region Outlook application event handlers

		/// <summary>
		/// Clears the window lists. The finally block then releases the Items, window collections
		/// and Application COM objects even if clearing threw.
		/// </summary>
		private void OutlookApplication_Quit()
		{
			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_Quit)}");
				// remove all inspectors and explorers from list
				m_InspectorWindows.Clear();
				m_ExplorerWindows.Clear();
				_log.LogDebug($"<<{nameof(OutlookApplication_Quit)}");
			}
			catch (Exception e)
			{
				_log.LogError(e, nameof(OutlookApplication_Quit));
			}
			finally
			{
				// Let GC release all of the COM objects now
				_ReleaseComObject(m_SentFolderItems);
				_ReleaseComObject(m_InboxFolderItems);
				_ReleaseComObject(m_Inspectors);
				_ReleaseComObject(m_Explorers);
				_ReleaseComObject(m_Application);

				// Collect followed by WaitForPendingFinalizers makes finalizable wrappers run
				// their finalizers now rather than at some later collection.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// Wraps each explorer once: FindOutlookExplorer returns the existing wrapper when the same
		/// explorer is seen again, such as one already passed in by the constructor. The ribbon is
		/// invalidated first so its callbacks run again for the new window. Errors are logged and
		/// not rethrown, so Outlook never receives an exception from this event.
		/// </summary>
		private void OutlookApplication_NewExplorer(Microsoft.Office.Interop.Outlook.Explorer explorer)
		{
			OutlookExplorer oe = null;
			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_NewExplorer)}");
				Globals.Ribbons.ActRibbon?.RibbonUI?.Invalidate();
				if ((oe = FindOutlookExplorer(explorer)) == null)
				{
					oe = new OutlookExplorer(explorer);
					_log.LogDebug($"{nameof(OutlookApplication_NewExplorer)}: {oe.Explorer.GetHashCode()}");
					m_ExplorerWindows.Add(oe);
					// subscribe to the window close handler to remove it from the windows list
					oe.Close += OutlookApplication_ExplorerClose;
				}
				_log.LogDebug($"<<{nameof(OutlookApplication_NewExplorer)}");
			}
			catch (Exception e)
			{
				_log.LogError(e, nameof(OutlookApplication_NewExplorer));
			}
			finally
			{
				// drop reference to array element so that GC can release the object
				oe = null;
			}
		}

		/// <summary>
		/// Runs when a tracked wrapper raises Close. It unsubscribes first, so the wrapper's event
		/// no longer holds this handler, then removes the wrapper from m_ExplorerWindows by
		/// reference.
		/// </summary>
		private void OutlookApplication_ExplorerClose(Object sender, EventArgs e)
		{
			OutlookExplorer oe = null;
			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_ExplorerClose)}");
				oe = (OutlookExplorer)sender;
				_log.LogDebug($"{nameof(OutlookApplication_ExplorerClose)}({oe.Explorer.GetHashCode()})");
				oe.Close -= OutlookApplication_ExplorerClose;
				m_ExplorerWindows.Remove(oe);
				_log.LogDebug($"<<{nameof(OutlookApplication_ExplorerClose)}({oe.Explorer.GetHashCode()})");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookApplication_ExplorerClose));
			}
			finally
			{
				// drop reference to array element so that GC can release the object
				oe = null;
			}
		}

		/// <summary>
		/// Same pattern as OutlookApplication_NewExplorer, for inspector windows kept in
		/// m_InspectorWindows.
		/// </summary>
		private void OutlookApplication_NewInspector(Microsoft.Office.Interop.Outlook.Inspector inspector)
		{
			OutlookInspector oi = null;

			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_NewInspector)}");
				Globals.Ribbons.ActRibbon?.RibbonUI?.Invalidate();

				if ((oi = FindOutlookInspector(inspector)) == null)
				{
					oi = new OutlookInspector(inspector);
					_log.LogDebug($"{nameof(OutlookApplication_NewInspector)}({oi.Inspector.GetHashCode()})");
					m_InspectorWindows.Add(oi);
					// subscribe to the window close handler to remove it from the windows list
					oi.Close += OutlookApplication_InspectorClose;
				}

				_log.LogDebug($"<<{nameof(OutlookApplication_NewInspector)}({oi.Inspector.GetHashCode()})");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookApplication_NewInspector));
			}
			finally
			{
				oi = null;
			}
		}

		/// <summary>
		/// Same pattern as OutlookApplication_ExplorerClose, for inspector wrappers.
		/// </summary>
		private void OutlookApplication_InspectorClose(Object sender, EventArgs e)
		{
			OutlookInspector oi = null;
			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_InspectorClose)}");
				oi = (OutlookInspector)sender;
				_log.LogDebug($"{nameof(OutlookApplication_InspectorClose)}({oi.Inspector.GetHashCode()})");
				oi.Close -= OutlookApplication_InspectorClose;
				m_InspectorWindows.Remove(oi);
				_log.LogDebug($"<<{nameof(OutlookApplication_InspectorClose)}({oi.Inspector.GetHashCode()})");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookApplication_InspectorClose));
			}
			finally
			{
				oi = null;
			}
		}

		/// <summary>
		/// A failure in HookEvents is only logged and leaves the folder fields and id lists null,
		/// and MailItemData construction relies on those lists.
		/// </summary>
		private void OutlookApplication_MAPILogonComplete()
		{
			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_MAPILogonComplete)}({m_Application.GetHashCode()})");
				HookEvents();
				_log.LogDebug($"<<{nameof(OutlookApplication_MAPILogonComplete)}({m_Application.GetHashCode()})");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookApplication_MAPILogonComplete));
			}
		}

		/// <summary>
		/// Diagnostic only: logs the first type in the order tested that the item matches, and
		/// changes nothing.
		/// </summary>
		private void OutlookApplication_ItemLoad(object item)
		{
			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_ItemLoad)}({m_Application.GetHashCode()})");
				if (item is AppointmentItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.AppointmentItem");
				else if (item is ContactItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.ContactItem");
				else if (item is DistListItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.DistListItem");
				else if (item is DocumentItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.DocumentItem");
				else if (item is JournalItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.JournalItem");
				else if (item is MailItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.MailItem");
				else if (item is MeetingItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.MeetingItem");
				else if (item is MobileItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.MobileItem");
				else if (item is NoteItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.NoteItem");
				else if (item is PostItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.PostItem");
				else if (item is RemoteItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.RemoteItem");
				else if (item is ReportItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.ReportItem");
				else if (item is SharingItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.SharingItem");
				else if (item is StorageItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.StorageItem");
				else if (item is TaskItem)
					_log.LogDebug("OutlookApplication_ItemLoad: Outlook.TaskItem");
				else
					_log.LogDebug("OutlookApplication_ItemLoad: unknown");
				_log.LogDebug($"<<{nameof(OutlookApplication_ItemLoad)}({m_Application.GetHashCode()})");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookApplication_ItemLoad));
			}
		}

		/// <summary>
		/// cancel is never set, so the send always proceeds; copying the mail and recording its
		/// history happen here, and the history work runs without being awaited.
		/// </summary>
		private void OutlookApplication_ItemSend(object item, ref bool cancel)
		{
			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_ItemSend)}({m_Application.GetHashCode()}, {item.GetHashCode()}");

				if (!(item is MailItem mailItem))
				{
					_log.LogDebug("OutlookApplication_ItemSend: not Outlook.MailItem");
					return;
				}

				// ensure up-to-date prefs, as user may have changed Auto history category
				var preferences = ServiceContainer.Current.Get<IPreferenceService>();
				if (preferences.HistoryRecordOption == (int)HistoryRecordingOptions.HistoryEmailRecordingOption.None)
				{
					// update the Email AutoRecord menu state for this session from pref (may have changed in Admin panel)
					preferences.SetRecordingOptions();
					_log.LogDebug("OutlookApplication_ItemSend: AASentHistoryType = None");
					return;
				}

				// make a copy the mail item on this thread, as Outlook may release the original item...
				MailItemData mailItemData = new MailItemData(mailItem);
				_log.LogDebug($"OutlookApplication_ItemSend: {mailItemData.SentOn} {mailItemData.Subject}, {mailItemData.Originator.EmailAddress}");
				// The task is not awaited, so sending is never held up. Its exceptions are not
				// seen by this catch, so they are logged when the task fails.
				Task t = AddSentEmailToHistory(mailItemData).ContinueWith(f => _log.LogError(f.Exception.GetBaseException(), nameof(AddSentEmailToHistory)), TaskContinuationOptions.OnlyOnFaulted);

				_log.LogDebug($"<<{nameof(OutlookApplication_ItemSend)}({m_Application.GetHashCode()}, {item.GetHashCode()}");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookApplication_ItemSend));
			}
		}

		/// <summary>
		/// Outlook passes the EntryID of newly delivered mail, and non-mail items are ignored. The
		/// cache check comes before the option check, so a message is marked as seen even when
		/// received-mail recording is off, and the Inbox ItemAdd handler then skips it.
		/// </summary>
		private void OutlookApplication_NewMailEx(string entryId)
		{
			try
			{
				_log.LogDebug($">>{nameof(OutlookApplication_NewMailEx)}({m_Application.GetHashCode()}): entryID = {entryId}");

				if (!(m_Session.GetItemFromID(entryId) is MailItem mailItem))
					return;
				_log.LogDebug($"OutlookApplication_NewMailEx(item {mailItem.GetHashCode()})");

				if (MailItemIsCached(mailItem))
					return;

				// update the Email AutoRecord option for this session from pref (may have changed in Admin panel)
				if (HistoryRecordingOptions.AARcvdHistoryType == HistoryRecordingOptions.HistoryEmailRecordingOption.None)
				{
					_log.LogDebug("OutlookApplication_NewMailEx: AARcvdHistoryType = None");
					return;
				}

				// make a copy the mail item on this thread, as Outlook may release the original item...
				MailItemData mailItemData = new MailItemData(mailItem);
				_log.LogDebug($"OutlookApplication_NewMailEx: {mailItemData.ReceivedTime} {mailItemData.Subject}, {mailItemData.Originator.EmailAddress}");

				// Task.Run moves the history work off Outlook's thread. The inner task is not
				// awaited, and only its faults are seen, by the continuation.
				Task.Run(() =>
				{
					Task t = AddReceivedEmailToHistory(mailItemData).ContinueWith(f => _log.LogError(f.Exception.GetBaseException(), nameof(AddReceivedEmailToHistory)), TaskContinuationOptions.OnlyOnFaulted);
				});

				_log.LogDebug($"<<{nameof(OutlookApplication_NewMailEx)}({m_Application.GetHashCode()})");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookApplication_NewMailEx));
			}
		}

		/// <summary>
		/// Only logs; no page is added to propertyPages.
		/// </summary>
		private void OutlookApplication_OptionPagesAdd(PropertyPages propertyPages)
		{
			try
			{
				_log.BeginMethod(nameof(OutlookApplication_OptionPagesAdd));
				_log.LogDebug($">>{nameof(OutlookApplication_OptionPagesAdd)}");
				_log.LogDebug($"<<{nameof(OutlookApplication_OptionPagesAdd)}");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookApplication_OptionPagesAdd));
			}
		}

		/*
		 * Call code on Inbox.Items.ItemAdd event
		 * 
		 * BeforeFolderSwitch notification does not handle Inlay email properties
		 */
		private void OutlookItems_ItemAdd(object item)
		{
			try
			{
				_log.LogDebug($">>{nameof(OutlookItems_ItemAdd)}({m_Application.GetHashCode()}, {item.GetHashCode()})");

				// Both the Inbox and the Calendar ItemAdd events share this handler, so mail and
				// appointments arrive here. Unlike NewMailEx, the snapshot is built before the
				// option check.
				if (item is MailItem mailItem)
				{
					if (MailItemIsCached(mailItem))
						return;

					// make a copy the mail item on this thread, as Outlook may release the original item...
					MailItemData mailItemData = new MailItemData(mailItem);
					_log.LogDebug($"OutlookItems_ItemAdd: {mailItemData.ReceivedTime} {mailItemData.Subject}, {mailItemData.Originator.EmailAddress}");

					// real-time AddReceivedEmailToHistory isn't captured on initial load,
					// so handle in OutlookItems_ItemAdd
					if (HistoryRecordingOptions.AARcvdHistoryType == HistoryRecordingOptions.HistoryEmailRecordingOption.None)
					{
						_log.LogDebug("OutlookItems_ItemAdd: AARcvdHistoryType = None");
						return;
					}
					// Only faults are observed, and only through the continuation, which logs the
					// base exception.
					_ = Task.Run(() => AddReceivedEmailToHistory(mailItemData)).ContinueWith(f => _log.LogError(f.Exception.GetBaseException(), nameof(AddReceivedEmailToHistory)), TaskContinuationOptions.OnlyOnFaulted);
					return;
				}
				else if(item is AppointmentItem appointmentItem)
				{
					// The returned bool is ignored.
					AddInsertedAppointmentToActivity(appointmentItem);
				}

				_log.LogDebug($"<<{nameof(OutlookItems_ItemAdd)}({m_Application.GetHashCode()}, {item.GetHashCode()})");
			}
			catch (Exception ex)
			{
				_log.LogError(ex, nameof(OutlookItems_ItemAdd));
			}
		}

		#endregion

		/// <summary>
		/// Returns true at once for meetings the current user organized, so no activity is created
		/// for them. For other meetings an activity is created only when a response was requested
		/// and the status is accepted. The method then returns CreateActivity's result, or false
		/// when those checks fail.
		/// </summary>
		private bool AddInsertedAppointmentToActivity(AppointmentItem item)
		{
			_log.BeginMethod(nameof(AddInsertedAppointmentToActivity));
			string organizer = item.GetOrganizer().Address;
			if (organizer == _activeEmail)
				return true;

			// put Inlay acknoweldged meetings on Activity calendar
			bool ok = false;
			if (item.ResponseRequested && item.ResponseStatus == OlResponseStatus.olResponseAccepted)
			{
				var activityService = ServiceContainer.Current.Get<IActivityService>();
				ok = activityService.CreateActivity(item);
			}
			_log.EndMethod(nameof(AddInsertedAppointmentToActivity));
			return ok;
		}

		/// <summary>
		/// Gathers every To, CC and BCC address, can drop the current user, looks the addresses up
		/// as contacts and adds one history entry for all matches. It returns true on every path
		/// that completes; an exception faults the task, and the caller's continuation logs it.
		/// </summary>
		private async Task<bool> AddSentEmailToHistory(MailItemData mailItemData)
		{
			var activityService = ServiceContainer.Current.Get<IActivityService>();

			_log.LogDebug($">>{nameof(AddSentEmailToHistory)}");
			List<RecipientInfo> mailItemContacts = mailItemData.All;
			var currentUser = GetCurrentOutlookUserEmail();
			bool excludeMe = HistoryRecordingOptions.AASentExcludeMyRecord;
			if (excludeMe)
			{
				_log.LogDebug($"{nameof(AddSentEmailToHistory)}: Removing {currentUser.EmailAddress}");
				// RemoveAll acts on mailItemData.All itself, so AddHistory later receives the
				// snapshot without the user as well. Because both addresses are lowercased, an
				// address of the user's that appears in To and again in CC is removed both times.
				mailItemContacts.RemoveAll(ri => string.Compare(ri.EmailAddress, currentUser.EmailAddress, StringComparison.OrdinalIgnoreCase) == 0);
			}
			List<string> contacts = mailItemContacts.Select(c => c.EmailAddress).ToList();

			// Updated Adding Users and having them as a different entity type
			var fields = await EmailFields();
			var contactList = await ServiceContainer.Current.Get<IContactService>().GetContactsFromEmail(contacts, fields);
			if (contactList.Count > 0)
			{
				_log.LogDebug($"{nameof(AddSentEmailToHistory)} * contacts {contacts.Count()}");
				var preferences = ServiceContainer.Current.Get<IPreferenceService>();
				// The history type is read before SetRecordingOptions runs, so this send uses the
				// value read here; None stops before any history is added.
				var historyType = (HistoryRecordingOptions.HistoryEmailRecordingOption)Enum.ToObject(typeof(HistoryRecordingOptions.HistoryEmailRecordingOption), preferences.HistoryRecordOption);
				var isPrivate = preferences.IsHistoryPrivate;
				//update final setting
				preferences.SetRecordingOptions();
				if (historyType == HistoryRecordingOptions.HistoryEmailRecordingOption.None)
					return true;

				// Determine if users are to be attached and remove those that are if marked to do so
				if (!HistoryRecordingOptions.AdminAllowAttachUsers)
				{
					// Matches that are users are dropped unless the admin allows attaching them;
					// AddHistory is still called even if this empties the list.
					contactList.RemoveAll(c => c.IsUser == true);
				}

				var historyId = await activityService.AddHistory(contactList, mailItemData, historyType, isPrivate);
				if (historyId != null)
				{
					_log.LogDebug($"{nameof(AddSentEmailToHistory)} * historyId: {historyId}");
				}
			}
			else
			{
				_log.LogDebug($"{nameof(AddSentEmailToHistory)} * No contacts matched");
			}

			_log.LogDebug($"<<{nameof(AddSentEmailToHistory)}");
			return true;
		}

		/// <summary>
		/// Only the sender is looked up. The option is checked again because it is read when this
		/// task runs, not when the event fired. Returns true on every path that completes.
		/// </summary>
		private async Task<bool> AddReceivedEmailToHistory(MailItemData mailItemData)
		{
			_log.LogDebug($">>{nameof(AddReceivedEmailToHistory)}");

			if (HistoryRecordingOptions.AARcvdHistoryType == HistoryRecordingOptions.HistoryEmailRecordingOption.None)
			{
				_log.LogDebug("OutlookApplication_NewMailEx: AARcvdHistoryType = None");
				return true;
			}

			var senderEmailAddress = mailItemData.Originator.EmailAddress;
			var fields = await EmailFields();
			var contacts = await ServiceContainer.Current.Get<IContactService>().GetContactFromEmail(senderEmailAddress, fields);
			if (contacts != null)
			{
				// Example: if InitialPrefSetupDate is noon and SentOn is 11:00 the same day,
				// nothing is recorded. For messages outside the Inbox tree, SentOn is the time of
				// the snapshot.
				if (HistoryRecordingOptions.InitialPrefSetupDate > mailItemData.SentOn)
				{
					_log.LogDebug($"{nameof(AddReceivedEmailToHistory)} * Received time" + String.Format("{0:u}", mailItemData.SentOn) + "< initialPrefSetupDate" + HistoryRecordingOptions.InitialPrefSetupDate);
					return true;
				}

				// Determine if users are to be attached and remove those that are if marked to do so
				if (!HistoryRecordingOptions.AdminAllowAttachUsers)
				{
					contacts.RemoveAll(c => c.IsUser == true);
				}
				var activityService = ServiceContainer.Current.Get<IActivityService>();
				//AARcvdHistoryType also reassigned to latest values at the beginning of each email request
				var historyId = await activityService.AddHistory(contacts, mailItemData, HistoryRecordingOptions.AARcvdHistoryType, HistoryRecordingOptions.AARcvdHistoryIsPrivate);
			}
			else
			{
				_log.LogDebug($"{nameof(AddReceivedEmailToHistory)} * No contacts matched");
			}
			
			_log.LogDebug($"<<{nameof(AddReceivedEmailToHistory)}");
			return true;
		}

		/// <summary>
		/// Finds a wrapper by reference equality on the COM object. Any exception, for example when
		/// the list is still null, gives null instead of propagating.
		/// </summary>
		internal static OutlookExplorer FindOutlookExplorer(object explorer)
		{
			OutlookExplorer oe;
			try
			{
				oe = m_ExplorerWindows.Find(e => e.Explorer == explorer);
			}
			catch
			{
				oe = null;
			}
			return oe;
		}

		internal static OutlookInspector FindOutlookInspector(object inspector)
		{
			OutlookInspector oi;
			try
			{
				oi = m_InspectorWindows.Find(i => i.Inspector == inspector);
			}
			catch
			{
				oi = null;
			}
			return oi;
		}

		/// <summary>
		/// Returns the folder's EntryID followed by those of its mail-type descendants, depth
		/// first, or an empty list when the folder's default item type differs from olItemType.
		/// Example: an Inbox with mail subfolder A holding mail subfolder B, and calendar subfolder
		/// C holding mail subfolder D, gives Inbox, A, B; D is not reached because C is not a mail
		/// folder.
		/// </summary>
		private List<string> GetEntryIdsForFolderTree(Microsoft.Office.Interop.Outlook.Folder folder, Microsoft.Office.Interop.Outlook.OlItemType olItemType)
        {
            List<string> folderIds = new List<string>();
			if (folder.DefaultItemType == olItemType)
			{
				folderIds.Add(folder.EntryID);
				EnumerateFolders(folder.Folders, folderIds);
			}
            return folderIds;
        }

        /// <summary>
        /// Subfolders are always tested against olMailItem, whatever type was passed to
        /// GetEntryIdsForFolderTree, and recursion only enters folders that pass.
        /// </summary>
        private void EnumerateFolders(Microsoft.Office.Interop.Outlook.Folders folders, List<string> folderIds)
        {
            foreach (Microsoft.Office.Interop.Outlook.MAPIFolder f in folders)
            {
                if (f.DefaultItemType == Microsoft.Office.Interop.Outlook.OlItemType.olMailItem)
                {
                    folderIds.Add(f.EntryID);
                    if (0 < f.Folders.Count)
                        EnumerateFolders(f.Folders, folderIds);
                }
            }
        }

		/// <summary>
		/// Returns false the first time an EntryID is seen, storing it, and true for that EntryID
		/// while it stays cached. AddOrGetExisting returns null when it inserts and the stored
		/// value otherwise. The lock serializes the two mail handlers around the check and the
		/// logging.
		/// </summary>
		private bool MailItemIsCached(MailItem mailItem)
		{
			bool cached = false;
			
			lock (EmailEntryIdCache)
			{
				string mailItemEntryID = mailItem.EntryID;
				if (EmailEntryIdCache.AddOrGetExisting(mailItemEntryID, Application.GetObjectReference(mailItem, OlReferenceType.olWeak), EmailEntryIdCacheEvictionPolicy) != null)
				{
					// For a repeat, reads the subject, the first 30 characters of the HTML body
					// and the size from Outlook, only for the log.
					_log.LogDebug($"MailItemCached * {mailItemEntryID} {mailItem.Subject} {new string(mailItem.HTMLBody.Take(30).ToArray())} ({mailItem.Size}) already cached");
					cached = true;
				}
			}

			return cached;
		}

		/// <summary>
		/// Decrements the runtime wrapper's reference count; null is ignored. Once the count
		/// reaches zero, later calls through that wrapper throw InvalidComObjectException.
		/// </summary>
		public static void _ReleaseComObject(Object o)
		{
			if (o != null)
			{
				Marshal.ReleaseComObject(o);
				o = null;
			}
		}

		public Microsoft.Office.Interop.Outlook.Application Application => m_Application;
		public Microsoft.Office.Interop.Outlook.NameSpace Session => m_Session;

		public static List<OutlookExplorer> ExplorerWindows => m_ExplorerWindows;

		public static List<OutlookInspector> InspectorWindows => m_InspectorWindows;

		/// <summary>
		/// Set by MailItemData: Inbox when the parent folder is in the Inbox tree, Sent for any
		/// other folder; Unknown is only the starting value.
		/// </summary>
		public enum MailItemRootFolder
		{
			Unknown = -1,
			Inbox = 0,
			Sent = 1
		}

		/// <summary>
		/// Copies a mail item's data on Outlook's thread so that background tasks never touch the
		/// COM object, and saves a .msg copy to a temp file that Dispose deletes.
		/// </summary>
		public class MailItemData : IDisposable
		{
			private const string LOG_SOURCE = nameof(MailItemData);
			/// <summary>
			/// Schema name of the message flags property, read and written by the constructor
			/// through PropertyAccessor.
			/// </summary>
			private const string PR_MESSAGE_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x0E070003";
			private const string PR_MSGFLAG_UNSENT = "http://schemas.microsoft.com/mapi/proptag/0x10800003";
			private static readonly ILogSupport _log = ServiceContainer.Current.Get<ILogSupport>();
			/// <summary>
			/// Single-type sets passed to DeconstructRecipients as filters to pick a message's To,
			/// CC or BCC recipients.
			/// </summary>
			public static HashSet<OlMailRecipientType> ORIGINATORTYPE = new HashSet<OlMailRecipientType>()
			{
				OlMailRecipientType.olOriginator
			};
			public static HashSet<OlMailRecipientType> TOTYPE = new HashSet<OlMailRecipientType>()
			{
				OlMailRecipientType.olTo
			};
			public static HashSet<OlMailRecipientType> CCTYPE = new HashSet<OlMailRecipientType>()
			{
				OlMailRecipientType.olCC
			};
			public static HashSet<OlMailRecipientType> BCCTYPE = new HashSet<OlMailRecipientType>()
			{
				OlMailRecipientType.olBCC
			};
			/// <summary>
			/// Holds To, CC and BCC in that order; the originator is not included.
			/// </summary>
			public List<RecipientInfo> All { get; } = new List<RecipientInfo>();

			/// <summary>
			/// A new temp path with a .msg extension for each instance, so concurrent snapshots
			/// never share a file.
			/// </summary>
			public string MSGFileName { get; } = System.IO.Path.ChangeExtension(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString()), "msg");

			// this is confusing, and hard to read, but is necessary to deal the the .net/exchange/smtp/x500 address confusion

			// now a message is sent by sender and recipients resolved in the transport layer, any attempt to use Message.PropertyAccessor
			// on a sent mail item will result in an E_FAIL exception.
			// So if the message has been sent, we cannot set the unsent flag and it is saved as is.
			// The saved message file is deleted on dispose.

			public MailItemData(MailItem m)
			{
				if (m.Sent)
				{
					m.SaveAs(MSGFileName);
				}
				else
				{
					PropertyAccessor propertyAccessor = m.PropertyAccessor;
					try
					{
						_log.LogDebug("MailItemData set PR_MESSAGE_FLAGS");
						int flags = (int)propertyAccessor.GetProperty(PR_MESSAGE_FLAGS);
						_log.LogDebug($"MailItemData flags = {flags}");
						// Example: flags 9 are saved as 1, then restored to 9 after SaveAs, so the
						// item in Outlook keeps its flags. Any failure here is only logged, and no
						// .msg file may be written.
						propertyAccessor.SetProperty(PR_MESSAGE_FLAGS, flags - 8);
						int flagsAfter = (int)propertyAccessor.GetProperty(PR_MESSAGE_FLAGS);
						_log.LogDebug($"MailItemData flags after = {flagsAfter}");
						m.SaveAs(MSGFileName);
						propertyAccessor.SetProperty(PR_MESSAGE_FLAGS, flags);
					}
					catch (Exception ex)
					{
						_log.LogDebug($"MailItemData * failed setting PR_UNSENT {ex.Message}");
					}
					finally
					{
						_ReleaseComObject(propertyAccessor);
					}
				}

				EntryID = m.EntryID;

				// make this a Received type for local receipt
				string _parentEntryID = ((Microsoft.Office.Interop.Outlook.Folder)m.Parent).EntryID;
				_log.LogDebug("_parentEntryID ID" + _parentEntryID);
				_log.LogDebug("m.parent Name" + ((Microsoft.Office.Interop.Outlook.Folder)m.Parent).Name);

				MailItemRootFolder = MailItemRootFolder.Unknown;
				_log.LogDebug("m.senton" + m.SentOn.ToShortTimeString());
				// In the Inbox tree, SentOn keeps Outlook's value unless it is DateTime.MinValue
				// or has year 4501, in which case it becomes the current time. Any other folder
				// gives Sent, with SentOn set to the current time.
				if (m_InboxFolderTreeIds.Contains(_parentEntryID))
				{
					MailItemRootFolder = MailItemRootFolder.Inbox;
					if (m.SentOn == DateTime.MinValue || m.SentOn.Year == 4501)
					{
						SentOn = DateTime.Now;
					}
					else
					{
						SentOn = m.SentOn;
					}
				}
				else
				{
					MailItemRootFolder = MailItemRootFolder.Sent;
					SentOn = DateTime.Now;
				}
				_log.LogDebug("m.ReceivedTime" + m.ReceivedTime.ToShortTimeString());
				// ReceivedTime gets the same substitution in every folder.
				if (m.ReceivedTime == DateTime.MinValue || m.ReceivedTime.Year == 4501)
				{
					ReceivedTime = DateTime.Now;
				}
				else
				{
					ReceivedTime = m.ReceivedTime;
				}

				Subject = m.Subject;

				// Images are stripped from the HTML; the plain-text body is kept as it is.
				HTMLBody = RemoveAllImageNodes(m.HTMLBody);
				PlainTextBody = m.Body;
				Originator = GetSenderEmail(m);
				// Recipients are walked three times, once per type set. Distribution lists are
				// expanded into their members, so All can hold several entries for one listed
				// recipient.
				To = DeconstructRecipients(m.Recipients, TOTYPE).ToList();
				CC = DeconstructRecipients(m.Recipients, CCTYPE).ToList();
				BCC = DeconstructRecipients(m.Recipients, BCCTYPE).ToList();

				All.AddRange(To);
				All.AddRange(CC);
				All.AddRange(BCC);

				manualAttach = false;
				_log.LogDebug("<<MailItemData");
			}

			/// <summary>
			/// Removes every &lt;img ...&gt; tag, case-insensitively, plus a following &lt;/img&gt;
			/// when only whitespace lies between them. Example: &lt;p&gt;a&lt;img
			/// src=x&gt;b&lt;/p&gt; becomes &lt;p&gt;ab&lt;/p&gt;. If Replace throws, for example
			/// on null input, the input is returned unchanged.
			/// </summary>
			public static string RemoveAllImageNodes(string html)
			{
				try
				{
					html = System.Text.RegularExpressions.Regex.Replace(html, @"<img\s[^>]*>(?:\s*?</img>)?", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				}
				catch (Exception ex)
				{
					_log.LogDebug("MailItemData.RemoveAllImageNotes error: " + ex.Message);
				}
				return html;
			}

			public MailItemRootFolder MailItemRootFolder { get; }
			public string EntryID { get; }
			public DateTime SentOn { get; }
			public DateTime ReceivedTime { get; }
			public string Subject { get; }
			public string HTMLBody { get; }
			public string PlainTextBody { get; }
			public RecipientInfo Originator { get; }
			public List<RecipientInfo> To { get; }
			public List<RecipientInfo> CC { get; }
			public List<RecipientInfo> BCC { get; }

			public bool manualAttach { get; set; }

			private bool disposedValue = false;

			/// <summary>
			/// Deletes the temp .msg file at most once, from Dispose or from the finalizer. Errors
			/// such as a locked file are ignored, and the flag is still set.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (!disposedValue)
				{
					try
					{
						System.IO.File.Delete(MSGFileName);
					}
					catch (Exception)
					{
						//do nothing
					}

					disposedValue = true;
				}
			}

			~MailItemData()
			{
				Dispose(false);
			}

			/// <summary>
			/// An explicit implementation, so callers must cast to IDisposable to dispose;
			/// finalization is suppressed because the file is already deleted.
			/// </summary>
			void IDisposable.Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Uses the first RecipientInfo for the current user; First throws if that address entry's
		/// type yields none.
		/// </summary>
		public static RecipientInfo GetCurrentOutlookUserEmail()
		{
			return DeconstructAddressEntry(m_Session.CurrentUser.AddressEntry).First();
		}

		/// <summary>
		/// SMTP senders are taken straight from the item. For other senders, the Sender entry, or
		/// one resolved from the raw address when Sender is null, is flattened and its first result
		/// used; First throws if nothing is yielded.
		/// </summary>
		public static RecipientInfo GetSenderEmail(MailItem m)
		{
			string emailAddress = m.SenderEmailAddress;
			string name = m.SenderName;
			if (m.SenderEmailType == "SMTP")
				return new RecipientInfo(emailAddress, name);

			var sendingAccount = m.Sender;
			// Will throw exception if the ADDRESS TYPE is NOT SMTP
			if (sendingAccount == null)
				sendingAccount = m_Session.CreateRecipient(emailAddress).AddressEntry;
			return DeconstructAddressEntry(sendingAccount).First();
		}

		/// <summary>
		/// Lazy: recipients are read only as the result is enumerated, so Outlook is touched on the
		/// enumerating thread. A null type set includes every recipient.
		/// </summary>
		public static IEnumerable<RecipientInfo> DeconstructRecipients(Recipients recipients, HashSet<OlMailRecipientType> recipientTypes = null)
		{
			foreach (Recipient r in recipients)
			{
				if (recipientTypes == null || recipientTypes.Contains((OlMailRecipientType)r.Type))
				{
					foreach (var ri in DeconstructAddressEntry(r.AddressEntry))
					{
						yield return ri;
					}
				}
			}
		}

		public static IEnumerable<RecipientInfo> DeconstructAddressEntries(AddressEntries addressEntries)
		{
			foreach (AddressEntry addressEntry in addressEntries)
			{
				foreach (var ri in DeconstructAddressEntry(addressEntry))
				{
					yield return ri;
				}
			}
		}

		/// <summary>
		/// Flattens one address entry. Exchange and Outlook distribution lists are expanded through
		/// DeconstructAddressEntries, which recurses, so nested lists yield their members. Exchange
		/// users give their primary SMTP address, and Outlook contacts and SMTP entries give
		/// Address. Any other type, or null, yields nothing.
		/// </summary>
		public static IEnumerable<RecipientInfo> DeconstructAddressEntry(AddressEntry addressEntry)
		{
			if (addressEntry != null)
			{
				OlAddressEntryUserType addressEntryUserType = addressEntry.AddressEntryUserType;
				if (addressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry || addressEntryUserType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry)
				{
					AddressEntries members;
					if (addressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
					{
						ExchangeDistributionList dl = addressEntry.GetExchangeDistributionList();
						members = dl.Members;
						// Members has already been read, so the list object itself is released
						// before its members are walked.
						_ReleaseComObject(dl);
						dl = null;
					}
					else
					{
						members = addressEntry.Members;
					}
					foreach (var ri in DeconstructAddressEntries(members))
					{
						yield return ri;
					}
				}
				else if (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry || addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
				{
					ExchangeUser exchUser = addressEntry.GetExchangeUser();
					yield return new RecipientInfo(exchUser.PrimarySmtpAddress, exchUser.Name);
					exchUser = null;
				}
				else if (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olOutlookContactAddressEntry || addressEntry.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry)
				{
					yield return new RecipientInfo(addressEntry.Address, addressEntry.Name);
				}
			}
		}

		/// <summary>
		/// An address paired with a display name; the two-argument constructor lowercases the
		/// address, and the parameterless one leaves both properties null.
		/// </summary>
		public class RecipientInfo
		{
			public RecipientInfo()
			{
			}

			public RecipientInfo(string emailAddress, string name)
			{
				EmailAddress = emailAddress.ToLower();
				DisplayName = name;
			}

			public string EmailAddress { get; set; }
			public string DisplayName { get; set; }

			/// <summary>
			/// Equality compares only the addresses, lowercased, so the same address under
			/// different display names is equal.
			/// </summary>
			public override bool Equals(object obj)
			{
				var ri = obj as RecipientInfo;
				return EmailAddress.ToLower() == ri?.EmailAddress.ToLower();
			}

			public bool Equals(RecipientInfo rhs)
			{
				return EmailAddress.ToLower() == rhs?.EmailAddress.ToLower();
			}

			public override int GetHashCode()
			{
				return (DisplayName + EmailAddress).GetHashCode();
			}
		}
	}
}
