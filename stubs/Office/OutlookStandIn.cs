// Stand-in for Outlook itself, behind its interop interfaces: a mailbox, items, windows, and the events a host or test raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Outlook.StandIn
{
	internal static class EntryIds
	{
		internal static string Next() => "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
	}

	#region Application and session

	/// <summary>
	/// Outlook with one mailbox. The Raise... methods play the events Outlook raises.
	/// </summary>
	public class StandInApplication : Application
	{
		public StandInApplication(string userName, string smtpAddress)
		{
			Session = new StandInNameSpace(userName, smtpAddress);
		}

		public StandInNameSpace Session { get; }
		public StandInExplorers Explorers { get; } = new StandInExplorers();
		public StandInInspectors Inspectors { get; } = new StandInInspectors();

		NameSpace _Application.Session => Session;
		Explorers _Application.Explorers => Explorers;
		Inspectors _Application.Inspectors => Inspectors;

		/// <summary>
		/// The topmost explorer: here the one opened last that is still open; null when none is.
		/// </summary>
		public Explorer ActiveExplorer() => Explorers.Count == 0 ? null : Explorers[Explorers.Count];

		public object GetObjectReference(object Item, OlReferenceType ReferenceType) => new WeakReference(Item);

		public event ApplicationEvents_11_ItemSendEventHandler ItemSend;
		public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
		public event ApplicationEvents_11_QuitEventHandler Quit;
		public event ApplicationEvents_11_ItemLoadEventHandler ItemLoad;
		public event ApplicationEvents_11_MAPILogonCompleteEventHandler MAPILogonComplete;
		public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

		/// <summary>
		/// Raises ItemSend for an item about to be sent; returns the Cancel that the handlers leave.
		/// </summary>
		public bool RaiseItemSend(object item)
		{
			bool cancel = false;
			ItemSend?.Invoke(item, ref cancel);
			return cancel;
		}

		public void RaiseNewMailEx(string entryIDCollection) => NewMailEx?.Invoke(entryIDCollection);
		public void RaiseQuit() => Quit?.Invoke();
		public void RaiseItemLoad(object item) => ItemLoad?.Invoke(item);
		public void RaiseMAPILogonComplete() => MAPILogonComplete?.Invoke();
		public void RaiseOptionsPagesAdd() => OptionsPagesAdd?.Invoke(new StandInPropertyPages());
	}

	internal sealed class StandInPropertyPages : PropertyPages
	{
	}

	/// <summary>
	/// The mailbox of the current user: default folders Inbox, Sent Items, Outbox, Calendar and Contacts.
	/// </summary>
	public class StandInNameSpace : NameSpace
	{
		private readonly Dictionary<OlDefaultFolders, StandInFolder> m_DefaultFolders;

		internal StandInNameSpace(string userName, string smtpAddress)
		{
			CurrentUser = new StandInRecipient(StandInAddressEntry.Smtp(userName, smtpAddress), OlMailRecipientType.olOriginator);
			m_DefaultFolders = new Dictionary<OlDefaultFolders, StandInFolder>
			{
				{ OlDefaultFolders.olFolderInbox, Inbox = new StandInFolder("Inbox", OlItemType.olMailItem, null) },
				{ OlDefaultFolders.olFolderSentMail, SentItems = new StandInFolder("Sent Items", OlItemType.olMailItem, null) },
				{ OlDefaultFolders.olFolderOutbox, Outbox = new StandInFolder("Outbox", OlItemType.olMailItem, null) },
				{ OlDefaultFolders.olFolderCalendar, Calendar = new StandInFolder("Calendar", OlItemType.olAppointmentItem, null) },
				{ OlDefaultFolders.olFolderContacts, Contacts = new StandInFolder("Contacts", OlItemType.olContactItem, null) },
			};
		}

		public StandInRecipient CurrentUser { get; }
		Recipient NameSpace.CurrentUser => CurrentUser;

		public StandInFolder Inbox { get; }
		public StandInFolder SentItems { get; }
		public StandInFolder Outbox { get; }
		public StandInFolder Calendar { get; }
		public StandInFolder Contacts { get; }

		public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => m_DefaultFolders[FolderType];

		/// <summary>
		/// The item with this entry id anywhere in the folder tree, or null.
		/// </summary>
		public object GetItemFromID(string EntryIDItem) => m_DefaultFolders.Values.Select(f => f.FindItem(EntryIDItem)).FirstOrDefault(i => i != null);

		/// <summary>
		/// Outlook resolves the name against its address books; here it is taken as an SMTP address.
		/// </summary>
		public Recipient CreateRecipient(string RecipientName) => new StandInRecipient(StandInAddressEntry.Smtp(RecipientName, RecipientName), OlMailRecipientType.olTo);
	}

	#endregion

	#region Folders

	public class StandInFolder : Folder
	{
		// the collection that holds this folder; null for a default folder
		private StandInFolders m_Owner;

		internal StandInFolder(string name, OlItemType defaultItemType, StandInFolders owner)
		{
			Name = name;
			DefaultItemType = defaultItemType;
			m_Owner = owner;
			Folders = new StandInFolders(this);
		}

		public string Name { get; }
		public string EntryID { get; } = EntryIds.Next();
		public OlItemType DefaultItemType { get; }
		public StandInFolders Folders { get; }
		public StandInItems Items { get; } = new StandInItems();

		Folders MAPIFolder.Folders => Folders;
		Items MAPIFolder.Items => Items;

		public void Delete()
		{
			if (m_Owner == null)
				throw new InvalidOperationException($"The default folder {Name} cannot be deleted.");
			m_Owner.List.Remove(this);
			m_Owner = null;
		}

		/// <summary>
		/// Puts the item into this folder, taking it out of the folder it was in, and raises this
		/// folder's ItemAdd; raiseItemAdd false fills the folder silently (mail there before the add-in loads).
		/// </summary>
		public void AddItem(StandInItem item, bool raiseItemAdd = true)
		{
			(item.Parent as StandInFolder)?.Items.List.Remove(item);
			item.Parent = this;
			Items.List.Add(item);
			if (raiseItemAdd)
				Items.RaiseItemAdd(item);
		}

		internal StandInItem FindItem(string entryId) =>
			Items.List.FirstOrDefault(i => i.EntryID == entryId) ?? Folders.List.Select(f => f.FindItem(entryId)).FirstOrDefault(i => i != null);
	}

	public class StandInFolders : Folders
	{
		private readonly StandInFolder m_Parent;
		internal readonly List<StandInFolder> List = new List<StandInFolder>();

		internal StandInFolders(StandInFolder parent)
		{
			m_Parent = parent;
		}

		public int Count => List.Count;

		/// <summary>
		/// A new sub-folder holds the same kind of item as its parent.
		/// </summary>
		public StandInFolder Add(string Name)
		{
			var folder = new StandInFolder(Name, m_Parent.DefaultItemType, this);
			List.Add(folder);
			return folder;
		}

		MAPIFolder Folders.Add(string Name) => Add(Name);

		public IEnumerator GetEnumerator() => List.GetEnumerator();
	}

	public class StandInItems : Items
	{
		internal readonly List<StandInItem> List = new List<StandInItem>();

		public int Count => List.Count;
		public object this[object Index] => List[Convert.ToInt32(Index) - 1];
		public IEnumerator GetEnumerator() => List.GetEnumerator();

		public event ItemsEvents_ItemAddEventHandler ItemAdd;

		internal void RaiseItemAdd(StandInItem item) => ItemAdd?.Invoke(item);
	}

	#endregion

	#region Items

	/// <summary>
	/// What mails and appointments share: entry id, folder, subject, body, recipients.
	/// </summary>
	public abstract class StandInItem
	{
		/// <summary>
		/// Outlook's value for "no date" (1 January 4501).
		/// </summary>
		public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

		public string EntryID { get; } = EntryIds.Next();
		public object Parent { get; internal set; }
		public string Subject { get; set; } = "";
		public string Body { get; set; } = "";
		public StandInRecipients Recipients { get; } = new StandInRecipients();
	}

	public class StandInMailItem : StandInItem, MailItem
	{
		private const string PR_MESSAGE_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x0E070003";
		private const int MSGFLAG_READ = 0x1;
		private const int MSGFLAG_UNSENT = 0x8;
		private bool m_Sent;

		/// <summary>
		/// A new mail is unsent, as in Outlook.
		/// </summary>
		public StandInMailItem()
		{
			PropertyAccessor.SetProperty(PR_MESSAGE_FLAGS, MSGFLAG_UNSENT);
		}

		Recipients MailItem.Recipients => Recipients;

		public StandInPropertyAccessor PropertyAccessor { get; } = new StandInPropertyAccessor();
		PropertyAccessor MailItem.PropertyAccessor => PropertyAccessor;

		/// <summary>
		/// Keeps PR_MESSAGE_FLAGS in step as the store does: a sent mail is read and no longer unsent.
		/// </summary>
		public bool Sent
		{
			get => m_Sent;
			set
			{
				m_Sent = value;
				int flags = (int)PropertyAccessor.GetProperty(PR_MESSAGE_FLAGS);
				PropertyAccessor.SetProperty(PR_MESSAGE_FLAGS, value ? (flags & ~MSGFLAG_UNSENT) | MSGFLAG_READ : flags | MSGFLAG_UNSENT);
			}
		}

		/// <summary>
		/// The display names of the To recipients joined by "; "; setting it replaces them (';' or ',' between addresses).
		/// </summary>
		public string To
		{
			get => Recipients.Names(OlMailRecipientType.olTo);
			set => Recipients.Replace(OlMailRecipientType.olTo, value);
		}

		public string CC
		{
			get => Recipients.Names(OlMailRecipientType.olCC);
			set => Recipients.Replace(OlMailRecipientType.olCC, value);
		}

		public string BCC
		{
			get => Recipients.Names(OlMailRecipientType.olBCC);
			set => Recipients.Replace(OlMailRecipientType.olBCC, value);
		}

		public DateTime SentOn { get; set; } = NoDate;
		public DateTime ReceivedTime { get; set; } = NoDate;
		public string HTMLBody { get; set; } = "";
		public string SenderEmailAddress { get; set; } = "";
		public string SenderName { get; set; } = "";
		public string SenderEmailType { get; set; } = "";
		public AddressEntry Sender { get; set; }

		public int Size => Encoding.UTF8.GetByteCount(Subject + Body + HTMLBody);

		/// <summary>
		/// Sets Sender and the sender's name, address and type ("EX" for an Exchange entry, else "SMTP") from one entry.
		/// </summary>
		public void SetSender(AddressEntry entry)
		{
			Sender = entry;
			SenderName = entry.Name;
			SenderEmailAddress = entry.Address;
			bool exchange = entry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
				|| entry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry
				|| entry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry;
			SenderEmailType = exchange ? "EX" : "SMTP";
		}

		/// <summary>
		/// Writes the mail as MIME-like text: headers, a blank line, then the HTML body (or the plain one).
		/// </summary>
		public void SaveAs(string Path)
		{
			string Header(OlMailRecipientType type) => string.Join(", ", Recipients.OfType(type).Select(r => $"{r.Name} <{r.Address}>"));

			var text = new StringBuilder();
			text.AppendLine($"From: {SenderName} <{SenderEmailAddress}>");
			text.AppendLine($"To: {Header(OlMailRecipientType.olTo)}");
			text.AppendLine($"Cc: {Header(OlMailRecipientType.olCC)}");
			text.AppendLine($"Bcc: {Header(OlMailRecipientType.olBCC)}");
			text.AppendLine($"Subject: {Subject}");
			if (SentOn != NoDate)
				text.AppendLine($"Date: {SentOn.ToUniversalTime():r}");
			if (((int)PropertyAccessor.GetProperty(PR_MESSAGE_FLAGS) & MSGFLAG_UNSENT) != 0)
				text.AppendLine("X-Unsent: 1");
			bool html = HTMLBody.Length > 0;
			text.AppendLine($"Content-Type: text/{(html ? "html" : "plain")}; charset=utf-8");
			text.AppendLine();
			text.Append(html ? HTMLBody : Body);
			File.WriteAllText(Path, text.ToString(), Encoding.UTF8);
		}
	}

	public class StandInAppointmentItem : StandInItem, AppointmentItem
	{
		Recipients AppointmentItem.Recipients => Recipients;

		public AddressEntry Organizer { get; set; }
		public AddressEntry GetOrganizer() => Organizer;

		public bool ResponseRequested { get; set; } = true;
		public OlResponseStatus ResponseStatus { get; set; }
		public string GlobalAppointmentID { get; set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public bool AllDayEvent { get; set; }
		public string Location { get; set; } = "";
	}

	/// <summary>
	/// Named MAPI properties kept in a dictionary; reading one never set fails as in Outlook.
	/// </summary>
	public class StandInPropertyAccessor : PropertyAccessor
	{
		private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public object GetProperty(string SchemaName)
		{
			if (!m_Properties.TryGetValue(SchemaName, out object value))
				throw new COMException($"The property \"{SchemaName}\" is unknown or cannot be found.");
			return value;
		}

		public void SetProperty(string SchemaName, object Value) => m_Properties[SchemaName] = Value;
	}

	#endregion

	#region Recipients and address entries

	public class StandInRecipient : Recipient
	{
		internal StandInRecipient(AddressEntry addressEntry, OlMailRecipientType type)
		{
			AddressEntry = addressEntry;
			Type = (int)type;
		}

		public AddressEntry AddressEntry { get; }
		public string Address => AddressEntry.Address;
		public string Name => AddressEntry.Name;
		public int Type { get; }
	}

	public class StandInRecipients : Recipients
	{
		private readonly List<StandInRecipient> m_List = new List<StandInRecipient>();

		public int Count => m_List.Count;
		public StandInRecipient this[object Index] => m_List[Convert.ToInt32(Index) - 1];
		Recipient Recipients.this[object Index] => this[Index];
		public IEnumerator GetEnumerator() => m_List.GetEnumerator();

		/// <summary>
		/// Outlook resolves the name against its address books; here it is taken as an SMTP address. Type olTo.
		/// </summary>
		public StandInRecipient Add(string Name) => Add(StandInAddressEntry.Smtp(Name, Name), OlMailRecipientType.olTo);
		Recipient Recipients.Add(string Name) => Add(Name);

		/// <summary>
		/// Adds a recipient of the given type for an address entry of any kind.
		/// </summary>
		public StandInRecipient Add(AddressEntry entry, OlMailRecipientType type)
		{
			var recipient = new StandInRecipient(entry, type);
			m_List.Add(recipient);
			return recipient;
		}

		internal IEnumerable<StandInRecipient> OfType(OlMailRecipientType type) => m_List.Where(r => r.Type == (int)type);

		internal string Names(OlMailRecipientType type) => string.Join("; ", OfType(type).Select(r => r.Name));

		internal void Replace(OlMailRecipientType type, string addresses)
		{
			m_List.RemoveAll(r => r.Type == (int)type);
			foreach (string address in (addresses ?? "").Split(';', ',').Select(a => a.Trim()).Where(a => a.Length > 0))
				Add(StandInAddressEntry.Smtp(address, address), type);
		}
	}

	/// <summary>
	/// One address entry of any kind: SMTP, contact, Exchange user (its own ExchangeUser) or
	/// distribution list (its own ExchangeDistributionList for an Exchange list).
	/// </summary>
	public class StandInAddressEntry : AddressEntry, ExchangeUser, ExchangeDistributionList
	{
		public StandInAddressEntry(OlAddressEntryUserType type, string name, string address)
		{
			AddressEntryUserType = type;
			Name = name;
			Address = address;
		}

		public static StandInAddressEntry Smtp(string name, string address) => new StandInAddressEntry(OlAddressEntryUserType.olSmtpAddressEntry, name, address);

		/// <summary>
		/// An Exchange user: Address is its X.500 address, the SMTP address is PrimarySmtpAddress.
		/// </summary>
		public static StandInAddressEntry Exchange(string name, string primarySmtpAddress) =>
			new StandInAddressEntry(OlAddressEntryUserType.olExchangeUserAddressEntry, name, "/o=StandIn/ou=Exchange Administrative Group/cn=Recipients/cn=" + primarySmtpAddress.Split('@')[0])
			{
				PrimarySmtpAddress = primarySmtpAddress
			};

		public static StandInAddressEntry DistributionList(string name, bool exchange, params AddressEntry[] members)
		{
			var list = new StandInAddressEntry(exchange ? OlAddressEntryUserType.olExchangeDistributionListAddressEntry : OlAddressEntryUserType.olOutlookDistributionListAddressEntry, name, name);
			list.Members.List.AddRange(members);
			return list;
		}

		public string Address { get; }
		public string Name { get; }
		public OlAddressEntryUserType AddressEntryUserType { get; }
		public string PrimarySmtpAddress { get; set; }
		public StandInAddressEntries Members { get; } = new StandInAddressEntries();

		AddressEntries AddressEntry.Members => Members;
		AddressEntries ExchangeDistributionList.Members => Members;

		/// <summary>
		/// This entry for an Exchange user (local or remote), else null as in Outlook.
		/// </summary>
		public ExchangeUser GetExchangeUser() =>
			AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry || AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry ? this : null;

		public ExchangeDistributionList GetExchangeDistributionList() =>
			AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry ? this : null;
	}

	public class StandInAddressEntries : AddressEntries
	{
		internal readonly List<AddressEntry> List = new List<AddressEntry>();

		public IEnumerator GetEnumerator() => List.GetEnumerator();
	}

	#endregion

	#region Windows

	public class StandInExplorers : Explorers
	{
		private readonly List<StandInExplorer> m_List = new List<StandInExplorer>();

		public int Count => m_List.Count;
		public StandInExplorer this[object Index] => m_List[Convert.ToInt32(Index) - 1];
		Explorer Explorers.this[object Index] => this[Index];
		public IEnumerator GetEnumerator() => m_List.GetEnumerator();

		public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

		/// <summary>
		/// Opens an explorer window on the folder and raises NewExplorer; raiseNewExplorer false for
		/// a window already open before the add-in loads.
		/// </summary>
		public StandInExplorer Open(MAPIFolder folder, bool raiseNewExplorer = true)
		{
			var explorer = new StandInExplorer(this, folder);
			m_List.Add(explorer);
			if (raiseNewExplorer)
				NewExplorer?.Invoke(explorer);
			return explorer;
		}

		internal void Remove(StandInExplorer explorer) => m_List.Remove(explorer);
	}

	public class StandInExplorer : Explorer
	{
		private readonly StandInExplorers m_Owner;

		internal StandInExplorer(StandInExplorers owner, MAPIFolder folder)
		{
			m_Owner = owner;
			CurrentFolder = folder;
		}

		public MAPIFolder CurrentFolder { get; private set; }
		public StandInSelection Selection { get; } = new StandInSelection();
		Selection _Explorer.Selection => Selection;

		/// <summary>
		/// The reply being written in the reading pane, or null.
		/// </summary>
		public object ActiveInlineResponse { get; set; }

		public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
		public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
		public event ExplorerEvents_10_CloseEventHandler Close;

		public void SwitchFolder(MAPIFolder folder)
		{
			CurrentFolder = folder;
			FolderSwitch?.Invoke();
		}

		/// <summary>
		/// Makes these items the selection and raises SelectionChange.
		/// </summary>
		public void Select(params object[] items)
		{
			Selection.List.Clear();
			Selection.List.AddRange(items);
			SelectionChange?.Invoke();
		}

		/// <summary>
		/// Closes the window: raises Close, then drops it from Explorers.
		/// </summary>
		public void RaiseClose()
		{
			Close?.Invoke();
			m_Owner.Remove(this);
		}
	}

	public class StandInSelection : Selection
	{
		internal readonly List<object> List = new List<object>();

		public int Count => List.Count;
		public object this[object Index] => List[Convert.ToInt32(Index) - 1];
		public IEnumerator GetEnumerator() => List.GetEnumerator();
	}

	public class StandInInspectors : Inspectors
	{
		private readonly List<StandInInspector> m_List = new List<StandInInspector>();

		public int Count => m_List.Count;
		public StandInInspector this[object Index] => m_List[Convert.ToInt32(Index) - 1];
		Inspector Inspectors.this[object Index] => this[Index];
		public IEnumerator GetEnumerator() => m_List.GetEnumerator();

		public event InspectorsEvents_NewInspectorEventHandler NewInspector;

		/// <summary>
		/// Opens an item in its own window and raises NewInspector; raiseNewInspector false for a
		/// window already open before the add-in loads.
		/// </summary>
		public StandInInspector Open(object item, bool raiseNewInspector = true)
		{
			var inspector = new StandInInspector(this, item);
			m_List.Add(inspector);
			if (raiseNewInspector)
				NewInspector?.Invoke(inspector);
			return inspector;
		}

		internal void Remove(StandInInspector inspector) => m_List.Remove(inspector);
	}

	public class StandInInspector : Inspector
	{
		private readonly StandInInspectors m_Owner;

		internal StandInInspector(StandInInspectors owner, object item)
		{
			m_Owner = owner;
			CurrentItem = item;
		}

		public object CurrentItem { get; }

		public event InspectorEvents_10_CloseEventHandler Close;

		/// <summary>
		/// Closes the window: raises Close, then drops it from Inspectors.
		/// </summary>
		public void RaiseClose()
		{
			Close?.Invoke();
			m_Owner.Remove(this);
		}
	}

	#endregion
}
