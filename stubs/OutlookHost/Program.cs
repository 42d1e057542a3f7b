// The start's host: a stand-in for Outlook and the VSTO runtime. It saves the sign-in settings, loads the add-in into a stand-in mailbox and plays Outlook's events from typed lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Microsoft.Office.Tools.Outlook.StandIn;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Ribbon.StandIn;
using Microsoft.Win32;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Repository;
using ActOutlookAddIn;
using ActOutlookAddIn.Services;
using Application = System.Windows.Forms.Application;
using Exception = System.Exception;

namespace OutlookHost
{
	internal static class Program
	{
		private const string Help =
@"commands (each stands for something that happens in Outlook):
  mail <from-address> [subject words]        a mail arrives in the Inbox (ItemAdd, then NewMailEx)
  send <to-address>[;more] [subject words]   the user sends a mail (ItemSend)
  meeting <organizer-address> [subject]      an accepted meeting lands in the Calendar (ItemAdd)
  list                                       the Inbox's mails with their positions
  select <n> [n...] | select all             select Inbox mails in the explorer by position
  buttons                                    the ribbon buttons: name, label, enabled
  click <ButtonName>                         click a ribbon button
  wait <seconds>                             let handlers that run in the background finish
  quit                                       Outlook quits (also at end of input)";

		private static StandInApplication s_App;
		private static VstoRuntime s_Runtime;
		private static ActRibbon s_Ribbon;
		private static StandInExplorer s_Explorer;
		private static string s_UserName, s_Address;
		private static SynchronizationContext s_Ui;
		private static readonly HashSet<Form> s_SeenForms = new HashSet<Form>();
		private static string s_LogPath;
		private static long s_LogRead;

		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: OutlookHost.exe <Web API URL> [user] [password] [database] [smtp address]");
				return 2;
			}
			string url = args[0].TrimEnd('/');
			s_UserName = args.Length > 1 ? args[1] : "Robin Hale";
			string password = args.Length > 2 ? args[2] : "demo";
			string database = args.Length > 3 ? args[3] : "DemoDB";
			s_Address = args.Length > 4 ? args[4] : "robin.hale@example.com";

			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += (s, e) => Console.WriteLine($"[error on the UI thread] {e.Exception}");
			AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.WriteLine($"[unhandled error] {e.ExceptionObject}");
			TaskScheduler.UnobservedTaskException += (s, e) => { Console.WriteLine($"[unobserved task error] {e.Exception.InnerException}"); e.SetObserved(); };

			SaveSettings(url, s_UserName, password, database);

			// Outlook's mailbox, with its first window already open when add-ins load.
			s_App = new StandInApplication(s_UserName, s_Address);
			s_Explorer = s_App.Explorers.Open(s_App.Session.Inbox, raiseNewExplorer: false);

			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			s_Ui = SynchronizationContext.Current;
			var windowTimer = new System.Windows.Forms.Timer { Interval = 200 };
			windowTimer.Tick += (s, e) => { ShowWindows(); ShowLoggedErrors(); };
			windowTimer.Start();

			var context = new ApplicationContext();
			s_Ui.Post(_ => LoadAddIn(context), null);
			Application.Run(context);
			Console.WriteLine("host: ended");
			return 0;
		}

		/// <summary>
		/// What the CRM's installer saves: the sign-in settings (password in the stand-in scheme) and the install path.
		/// </summary>
		private static void SaveSettings(string url, string user, string password, string database)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\ACT\APFWOutlookAddressBooks\1"))
			{
				key.SetValue("user", user);
				key.SetValue("password", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
				key.SetValue("host", "localhost");
				key.SetValue("database", database);
				key.SetValue("WebAPIURL", url);
			}
			try
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Act\Install"))
					key.SetValue("InstallPath", AppDomain.CurrentDomain.BaseDirectory);
			}
			catch (Exception ex)
			{
				Console.WriteLine($"host: HKLM InstallPath not saved: {ex.Message}");
			}
			Console.WriteLine($"host: settings saved for {user} on {database} at {url}");
		}

		/// <summary>
		/// Loads the add-in and signs in, then starts reading commands (also when loading failed).
		/// </summary>
		private static async void LoadAddIn(ApplicationContext context)
		{
			try
			{
				await LoadAndSignIn();
			}
			catch (Exception ex)
			{
				Console.WriteLine($"the add-in did not load: {ex}");
			}
			new Thread(() => ReadCommands(context)) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Loads the add-in as VSTO does, prints what it built, and signs in where PrepareApi cannot.
		/// </summary>
		private static async Task LoadAndSignIn()
		{
			s_Runtime = new VstoRuntime(s_App);
			// Office starts its add-ins with no synchronization context current; the host's goes back afterwards.
			SynchronizationContext.SetSynchronizationContext(null);
			try
			{
				s_Runtime.Start((f, sp) => new ThisAddIn(f, sp));
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(s_Ui);
			}
			s_Ribbon = (ActRibbon)s_Runtime.Ribbons[0];
			// The add-in catches and logs its errors; the host follows its log file to show them.
			var logWriter = (StreamWriter)typeof(Logger).GetField("logStream", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(((LogSupport)ServiceContainer.Current.Get<ILogSupport>()).LogWriter);
			s_LogPath = (logWriter?.BaseStream as FileStream)?.Name;
			Console.WriteLine($"add-in log: {s_LogPath ?? "(off)"}");
			ShowLoggedErrors();
			s_App.RaiseMAPILogonComplete();

			foreach (RibbonTab tab in s_Ribbon.Tabs)
			{
				Console.WriteLine($"ribbon tab: {tab.Label}");
				foreach (RibbonGroup group in tab.Groups)
					Console.WriteLine($"  group: {(string.IsNullOrEmpty(group.Label) ? "(no label)" : group.Label)}: {string.Join(", ", group.Items.OfType<RibbonButton>().Select(b => b.Label))}");
			}
			Console.WriteLine($"explorer windows wrapped: {OutlookApplication.ExplorerWindows?.Count ?? 0}");
			string[] services = { Has<ILogSupport>(), Has<INotificationService>(), Has<IApiClient>(), Has<IContactsClient>(), Has<ICompaniesClient>(),
				Has<IGroupsClient>(), Has<IAttachmentsClient>(), Has<IMetadataClient>(), Has<IPreferenceService>(), Has<IActivityService>(),
				Has<ICompanyService>(), Has<IContactService>(), Has<IUserService>(), Has<IGroupService>() };
			Console.WriteLine($"services: {string.Join(", ", services)}");

			IApiClient client = ServiceContainer.Current.Get<IApiClient>();
			if (client != null && !client.Connected && !s_Ribbon.Enabled)
			{
				Console.WriteLine("Sign-in (AddinAPIHelper.PrepareApi) cannot run under Mono: WPF's Dispatcher.Invoke(Action) is missing. The host signs in the way PrepareApi's OK path does.");
				try
				{
					// PrepareApi's OK path: token, Connected, bearer token, the caches, then the ribbon.
					var response = await client.RefreshAuthenticationTokenAsync();
					if (response.StatusCode == HttpStatusCode.OK)
					{
						client.Connected = true;
						client.Configuration.BearerToken = response.Result;
						object helper = typeof(ThisAddIn).GetField("_addinApiHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s_Runtime.AddIn);
						await (Task)typeof(AddinAPIHelper).GetMethod("RefreshCaches", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helper, null);
						Console.WriteLine($"signed in as {s_UserName}");
						s_Ribbon.Enabled = true;
					}
					else
						Console.WriteLine($"sign-in refused: {(int)response.StatusCode}");
				}
				catch (Exception ex)
				{
					Console.WriteLine($"sign-in failed: {ex.GetBaseException().Message}");
				}
			}
			Console.WriteLine($"ribbon enabled: {s_Ribbon.Enabled}; type help for the commands");
		}

		private static string Has<T>() => typeof(T).Name + (ServiceContainer.Current.ServiceExists<T>() ? "" : " (missing)");

		/// <summary>
		/// Reads lines on this thread and runs each on the UI thread, as Outlook raises its events there.
		/// </summary>
		private static void ReadCommands(ApplicationContext context)
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				Console.WriteLine($"> {line.Trim()}");
				string command = words[0].ToLowerInvariant();
				if (command == "quit")
					break;
				if (command == "wait")
				{
					Thread.Sleep(TimeSpan.FromSeconds(words.Length > 1 && double.TryParse(words[1], out double seconds) ? seconds : 1));
					continue;
				}
				s_Ui.Send(_ => Run(command, words.Skip(1).ToArray()), null);
			}
			if (line == null)
				Console.WriteLine("(end of input: Outlook quits)");
			s_Ui.Send(_ => Quit(context), null);
		}

		private static void Run(string command, string[] args)
		{
			// The add-in's handlers block on .Result on this thread; with the WinForms context
			// current, their awaits would post back to this blocked thread and never finish.
			SynchronizationContext ui = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(null);
			try
			{
				string subject = string.Join(" ", args.Skip(1));
				switch (command)
				{
					case "mail" when args.Length > 0:
						var mail = new StandInMailItem { Subject = subject, Body = subject, Sent = true, SentOn = DateTime.Now, ReceivedTime = DateTime.Now, To = s_Address };
						mail.SetSender(StandInAddressEntry.Smtp(args[0], args[0]));
						s_App.Session.Inbox.AddItem(mail, raiseItemAdd: true);
						s_App.RaiseNewMailEx(mail.EntryID);
						Console.WriteLine($"mail from {args[0]} added to the Inbox as #{s_App.Session.Inbox.Items.Count} (ItemAdd, NewMailEx raised); the history is recorded in the background (wait before quit)");
						break;
					case "send" when args.Length > 0:
						var sent = new StandInMailItem { Subject = subject, Body = subject, To = args[0] };
						sent.SetSender(StandInAddressEntry.Smtp(s_UserName, s_Address));
						// Whatever Cancel comes back, the mail is neither sent nor filed here,
						// while Outlook sends it unless a handler sets Cancel.
						bool cancel = s_App.RaiseItemSend(sent);
						Console.WriteLine($"ItemSend raised for a mail to {args[0]}: Cancel = {cancel}");
						if (ShowLoggedErrors().Any(l => l.StartsWith("OutlookApplication_ItemSend")))
							Console.WriteLine("  (expected under the stand-in: ItemSend's copy of the unsent mail releases its PropertyAccessor with Marshal.ReleaseComObject, which takes no stand-in, so no history is recorded)");
						break;
					case "meeting" when args.Length > 0:
						DateTime start = DateTime.Now.AddHours(1);
						var meeting = new StandInAppointmentItem
						{
							Subject = subject, ResponseRequested = true, ResponseStatus = OlResponseStatus.olResponseAccepted,
							Organizer = StandInAddressEntry.Smtp(args[0], args[0]), Start = start, End = start.AddHours(1)
						};
						meeting.Recipients.Add(meeting.Organizer, OlMailRecipientType.olOriginator);
						meeting.Recipients.Add(StandInAddressEntry.Smtp(s_UserName, s_Address), OlMailRecipientType.olTo);
						// The meeting appears already accepted, with no meeting request in the
						// Inbox before it as Outlook would deliver.
						s_App.Session.Calendar.AddItem(meeting, raiseItemAdd: true);
						Console.WriteLine($"accepted meeting from {args[0]} added to the Calendar (ItemAdd raised)");
						break;
					case "list":
						int position = 0;
						foreach (StandInMailItem item in s_App.Session.Inbox.Items)
							Console.WriteLine($"  {++position}. {item.SenderEmailAddress}: {item.Subject}");
						Console.WriteLine($"{position} mail(s) in the Inbox");
						break;
					case "select" when args.Length > 0:
						var inbox = s_App.Session.Inbox.Items;
						if (args[0] != "all" && !args.All(a => int.TryParse(a, out int n) && n >= 1 && n <= inbox.Count))
						{
							Console.WriteLine($"positions run from 1 to {inbox.Count} (see list)");
							break;
						}
						object[] items = args[0] == "all" ? inbox.Cast<object>().ToArray() : args.Select(a => inbox[int.Parse(a)]).ToArray();
						s_Explorer.Select(items);
						Console.WriteLine($"{items.Length} mail(s) selected");
						break;
					case "buttons":
						foreach (StandInRibbonButton b in s_Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<StandInRibbonButton>())
							Console.WriteLine($"  {b.Name}: \"{b.Label}\" {(b.Enabled ? "enabled" : "disabled")}{(b.Visible ? "" : ", hidden")}");
						break;
					case "click" when args.Length > 0:
						StandInRibbonButton button = RibbonStandIn.FindButton(s_Ribbon, args[0]);
						if (button == null)
							Console.WriteLine($"no button named {args[0]} (see buttons)");
						else
						{
							button.PerformClick();
							Console.WriteLine($"{args[0]} clicked");
						}
						break;
					case "help":
						Console.WriteLine(Help);
						break;
					default:
						Console.WriteLine("unknown command or missing argument; type help");
						break;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine($"{command} failed: {ex.GetType().Name}: {Explain(ex.Message)}");
			}
			finally
			{
				ShowLoggedErrors();
				SynchronizationContext.SetSynchronizationContext(ui);
			}
		}

		/// <summary>
		/// Outlook quits: Quit, the add-in's Shutdown, then the end of the UI loop.
		/// </summary>
		private static void Quit(ApplicationContext context)
		{
			try
			{
				s_App.RaiseQuit();
				Console.WriteLine("Quit raised");
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Quit raised; the add-in's handler then failed with {ex.GetType().Name} ({ex.Message}): it releases Outlook's objects with Marshal.ReleaseComObject, which takes no stand-in");
			}
			try
			{
				// The host always calls Shutdown after Quit, while Outlook by default ends without
				// running an add-in's Shutdown.
				s_Runtime.Shutdown();
				Console.WriteLine("add-in shut down");
			}
			catch (Exception ex)
			{
				Console.WriteLine($"shutdown failed: {ex.Message}");
			}
			context.ExitThread();
		}

		/// <summary>
		/// Prints each window the add-in opens, once; a modal one (a message box) is then closed as the user's OK.
		/// </summary>
		private static void ShowWindows()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
			{
				if (!s_SeenForms.Add(form))
					continue;
				var texts = new List<string>();
				CollectTexts(form, texts);
				// Mono's message box draws its message itself rather than in a label.
				if (form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) is string message)
					texts.Insert(0, message);
				string shown = System.Text.RegularExpressions.Regex.Replace(string.Join(" | ", texts), @"\s+", " ");
				Console.WriteLine($"[window] {form.GetType().Name} \"{form.Text}\": {shown}");
				if (form.Modal)
					form.Close();
			}
			s_SeenForms.RemoveWhere(f => f.IsDisposed);
		}

		/// <summary>
		/// Prints the errors that the add-in logged since the last look (whole lines only).
		/// </summary>
		private static List<string> ShowLoggedErrors()
		{
			var errors = new List<string>();
			if (s_LogPath == null)
				return errors;
			using (var stream = new FileStream(s_LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Position = s_LogRead;
				string text = new StreamReader(stream).ReadToEnd();
				text = text.Substring(0, text.LastIndexOf('\n') + 1);
				s_LogRead += Encoding.UTF8.GetByteCount(text);
				foreach (string line in text.Split('\n').Where(l => l.Contains(" failed: ") || l.Contains("Exception:")))
				{
					// "<time>, <source> * <text>, ManagedThreadId: ..." -> <text>
					int star = line.IndexOf(" * ");
					string entry = star < 0 ? line.TrimEnd('\r') : line.Substring(star + 3);
					int tail = entry.IndexOf(", ManagedThreadId:");
					errors.Add(tail < 0 ? entry : entry.Substring(0, tail));
					Console.WriteLine($"[add-in log] {Explain(errors.Last())}");
				}
			}
			return errors;
		}

		private static string Explain(string message) =>
			message.Contains("PresentationFramework") ? message + " (WPF is not in Mono: the dialogs do not run here)" : message;

		private static void CollectTexts(Control parent, List<string> texts)
		{
			foreach (Control control in parent.Controls)
			{
				if (!string.IsNullOrWhiteSpace(control.Text))
					texts.Add(control.Text.Trim());
				CollectTexts(control, texts);
			}
		}
	}
}
