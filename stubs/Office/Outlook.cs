// Stand-in for Outlook's interop types (Microsoft.Office.Interop.Outlook): only the interfaces, events and enums the add-in uses.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
	#region Application

	public interface _Application
	{
		NameSpace Session { get; }
		Explorers Explorers { get; }
		Inspectors Inspectors { get; }
		Explorer ActiveExplorer();
		object GetObjectReference(object Item, OlReferenceType ReferenceType);
	}

	public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
	public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
	public delegate void ApplicationEvents_11_QuitEventHandler();
	public delegate void ApplicationEvents_11_ItemLoadEventHandler(object Item);
	public delegate void ApplicationEvents_11_MAPILogonCompleteEventHandler();
	public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler(PropertyPages Pages);

	public interface ApplicationEvents_11_Event
	{
		event ApplicationEvents_11_ItemSendEventHandler ItemSend;
		event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
		event ApplicationEvents_11_QuitEventHandler Quit;
		event ApplicationEvents_11_ItemLoadEventHandler ItemLoad;
		event ApplicationEvents_11_MAPILogonCompleteEventHandler MAPILogonComplete;
		event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;
	}

	public interface Application : _Application, ApplicationEvents_11_Event
	{
	}

	public interface NameSpace
	{
		Recipient CurrentUser { get; }
		object GetItemFromID(string EntryIDItem);
		Recipient CreateRecipient(string RecipientName);
		MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
	}

	/// <summary>
	/// Empty here; Outlook's PropertyPages has Add, Remove, Count and Item.
	/// </summary>
	public interface PropertyPages
	{
	}

	#endregion

	#region Windows

	public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

	public interface ExplorersEvents_Event
	{
		event ExplorersEvents_NewExplorerEventHandler NewExplorer;
	}

	public interface Explorers : IEnumerable, ExplorersEvents_Event
	{
		int Count { get; }
		Explorer this[object Index] { get; }
	}

	public interface _Explorer
	{
		MAPIFolder CurrentFolder { get; }
		Selection Selection { get; }
		object ActiveInlineResponse { get; }
	}

	public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
	public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
	public delegate void ExplorerEvents_10_CloseEventHandler();

	public interface ExplorerEvents_10_Event
	{
		event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
		event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
		event ExplorerEvents_10_CloseEventHandler Close;
	}

	public interface Explorer : _Explorer, ExplorerEvents_10_Event
	{
	}

	public interface Selection : IEnumerable
	{
		int Count { get; }
		object this[object Index] { get; }
	}

	public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

	public interface InspectorsEvents_Event
	{
		event InspectorsEvents_NewInspectorEventHandler NewInspector;
	}

	public interface Inspectors : IEnumerable, InspectorsEvents_Event
	{
		int Count { get; }
		Inspector this[object Index] { get; }
	}

	public interface _Inspector
	{
		object CurrentItem { get; }
	}

	public delegate void InspectorEvents_10_CloseEventHandler();

	public interface InspectorEvents_10_Event
	{
		event InspectorEvents_10_CloseEventHandler Close;
	}

	public interface Inspector : _Inspector, InspectorEvents_10_Event
	{
	}

	#endregion

	#region Folders

	public interface MAPIFolder
	{
		string Name { get; }
		string EntryID { get; }
		Folders Folders { get; }
		Items Items { get; }
		OlItemType DefaultItemType { get; }
		void Delete();
	}

	public interface Folder : MAPIFolder
	{
	}

	public interface Folders : IEnumerable
	{
		int Count { get; }
		/// <summary>
		/// Takes only a name here; Outlook's Add also takes an optional folder type.
		/// </summary>
		MAPIFolder Add(string Name);
	}

	public delegate void ItemsEvents_ItemAddEventHandler(object Item);

	public interface ItemsEvents_Event
	{
		event ItemsEvents_ItemAddEventHandler ItemAdd;
	}

	public interface Items : IEnumerable, ItemsEvents_Event
	{
		int Count { get; }
		object this[object Index] { get; }
	}

	#endregion

	#region Items

	/// <summary>
	/// Subject, HTMLBody, Body and Sender are read-only here but can be set in Outlook, whose
	/// MailItem also has far more members.
	/// </summary>
	public interface MailItem
	{
		string To { get; set; }
		string CC { get; set; }
		string BCC { get; set; }
		Recipients Recipients { get; }
		bool Sent { get; }
		void SaveAs(string Path);
		PropertyAccessor PropertyAccessor { get; }
		string EntryID { get; }
		object Parent { get; }
		System.DateTime SentOn { get; }
		System.DateTime ReceivedTime { get; }
		string Subject { get; }
		string HTMLBody { get; }
		string Body { get; }
		string SenderEmailAddress { get; }
		string SenderName { get; }
		string SenderEmailType { get; }
		AddressEntry Sender { get; }
		int Size { get; }
	}

	/// <summary>
	/// Subject, Start, End, AllDayEvent, Location and Body are read-only here but can be set in
	/// Outlook.
	/// </summary>
	public interface AppointmentItem
	{
		Recipients Recipients { get; }
		AddressEntry GetOrganizer();
		bool ResponseRequested { get; }
		OlResponseStatus ResponseStatus { get; }
		string GlobalAppointmentID { get; }
		System.DateTime Start { get; }
		System.DateTime End { get; }
		bool AllDayEvent { get; }
		string Location { get; }
		string Subject { get; }
		string Body { get; }
	}

	public interface PropertyAccessor
	{
		object GetProperty(string SchemaName);
		void SetProperty(string SchemaName, object Value);
	}

	// Item kinds the add-in only tells apart (ItemLoad, OutlookInspector).
	public interface ContactItem { }
	public interface DistListItem { }
	public interface DocumentItem { }
	public interface JournalItem { }
	public interface MeetingItem { }
	public interface MobileItem { }
	public interface NoteItem { }
	public interface PostItem { }
	public interface RemoteItem { }
	public interface ReportItem { }
	public interface SharingItem { }
	public interface StorageItem { }
	public interface TaskItem { }

	#endregion

	#region Recipients and address entries

	public interface Recipient
	{
		string Address { get; }
		string Name { get; }
		/// <summary>
		/// Read-only here; Outlook's Recipient.Type can be set.
		/// </summary>
		int Type { get; }
		AddressEntry AddressEntry { get; }
	}

	public interface Recipients : IEnumerable
	{
		int Count { get; }
		Recipient this[object Index] { get; }
		Recipient Add(string Name);
	}

	public interface AddressEntry
	{
		string Address { get; }
		string Name { get; }
		OlAddressEntryUserType AddressEntryUserType { get; }
		AddressEntries Members { get; }
		ExchangeDistributionList GetExchangeDistributionList();
		ExchangeUser GetExchangeUser();
	}

	/// <summary>
	/// Empty here; Outlook's AddressEntries has Count and Item.
	/// </summary>
	public interface AddressEntries : IEnumerable
	{
	}

	public interface ExchangeUser
	{
		string PrimarySmtpAddress { get; }
		string Name { get; }
	}

	public interface ExchangeDistributionList
	{
		AddressEntries Members { get; }
	}

	#endregion

	#region Enums

	public enum OlAddressEntryUserType
	{
		olExchangeUserAddressEntry = 0,
		olExchangeDistributionListAddressEntry = 1,
		olExchangeRemoteUserAddressEntry = 5,
		olOutlookContactAddressEntry = 10,
		olOutlookDistributionListAddressEntry = 11,
		olSmtpAddressEntry = 30
	}

	public enum OlDefaultFolders
	{
		olFolderOutbox = 4,
		olFolderSentMail = 5,
		olFolderInbox = 6,
		olFolderCalendar = 9,
		olFolderContacts = 10
	}

	public enum OlItemType
	{
		olMailItem = 0,
		olAppointmentItem = 1,
		olContactItem = 2
	}

	public enum OlMailRecipientType
	{
		olOriginator = 0,
		olTo = 1,
		olCC = 2,
		olBCC = 3
	}

	public enum OlReferenceType
	{
		olWeak = 0
	}

	public enum OlResponseStatus
	{
		olResponseNone = 0,
		olResponseOrganized = 1,
		olResponseTentative = 2,
		olResponseAccepted = 3,
		olResponseDeclined = 4,
		olResponseNotResponded = 5
	}

	#endregion
}
