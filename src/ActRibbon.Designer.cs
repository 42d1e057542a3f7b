namespace ActOutlookAddIn
{
    partial class ActRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActRibbon));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.ActTab = this.Factory.CreateRibbonTab();
            this.Contacts = this.Factory.CreateRibbonGroup();
            this.CreateContact = this.Factory.CreateRibbonButton();
            this.CreateActivity = this.Factory.CreateRibbonButton();
            this.Activities = this.Factory.CreateRibbonGroup();
            this.AttachToContacts = this.Factory.CreateRibbonButton();
            this.QuickAttachToContacts = this.Factory.CreateRibbonButton();
            this.ScheduleActivity = this.Factory.CreateRibbonButton();
            this.Preferences = this.Factory.CreateRibbonGroup();
            this.SynchronizeNow = this.Factory.CreateRibbonButton();
            this.ChangePreferences = this.Factory.CreateRibbonButton();
            this.grpInfo = this.Factory.CreateRibbonGroup();
            this.btnLearnMore = this.Factory.CreateRibbonButton();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.btnAddressBook = this.Factory.CreateRibbonButton();
            this.ActTab.SuspendLayout();
            this.Contacts.SuspendLayout();
            this.Activities.SuspendLayout();
            this.Preferences.SuspendLayout();
            this.grpInfo.SuspendLayout();
            this.group1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "attach_to_act_contacts.ico");
            this.imageList1.Images.SetKeyName(1, "createcontact_email.ico");
            // 
            // ActTab
            // 
            this.ActTab.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.ActTab.Groups.Add(this.Contacts);
            this.ActTab.Groups.Add(this.Activities);
            this.ActTab.Groups.Add(this.Preferences);
            this.ActTab.Groups.Add(this.grpInfo);
            this.ActTab.Groups.Add(this.group1);
            this.ActTab.Label = "Act!";
            this.ActTab.Name = "ActTab";
            // 
            // Contacts
            // 
            this.Contacts.Items.Add(this.CreateContact);
            this.Contacts.Items.Add(this.CreateActivity);
            this.Contacts.Label = "Create";
            this.Contacts.Name = "Contacts";
            // 
            // CreateContact
            // 
            this.CreateContact.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.CreateContact.Enabled = false;
            this.CreateContact.Image = ((System.Drawing.Image)(resources.GetObject("CreateContact.Image")));
            this.CreateContact.Label = "Create Contact";
            this.CreateContact.Name = "CreateContact";
            this.CreateContact.ScreenTip = "Create a new contact from email(s)";
            this.CreateContact.ShowImage = true;
            this.CreateContact.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.CreateContact_Click);
            // 
            // CreateActivity
            // 
            this.CreateActivity.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.CreateActivity.Enabled = false;
            this.CreateActivity.Image = ((System.Drawing.Image)(resources.GetObject("CreateActivity.Image")));
            this.CreateActivity.Label = "Create Activity";
            this.CreateActivity.Name = "CreateActivity";
            this.CreateActivity.ShowImage = true;
            this.CreateActivity.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.CreateActivity_Click);
            // 
            // Activities
            // 
            this.Activities.Items.Add(this.AttachToContacts);
            this.Activities.Items.Add(this.QuickAttachToContacts);
            this.Activities.Items.Add(this.ScheduleActivity);
            this.Activities.Label = "Attach";
            this.Activities.Name = "Activities";
            // 
            // AttachToContacts
            // 
            this.AttachToContacts.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.AttachToContacts.Enabled = false;
            this.AttachToContacts.Image = ((System.Drawing.Image)(resources.GetObject("AttachToContacts.Image")));
            this.AttachToContacts.Label = "Attach to Contacts";
            this.AttachToContacts.Name = "AttachToContacts";
            this.AttachToContacts.ScreenTip = "Create history from each selected email";
            this.AttachToContacts.ShowImage = true;
            this.AttachToContacts.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.AttachToContacts_Click);
            // 
            // QuickAttachToContacts
            // 
            this.QuickAttachToContacts.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.QuickAttachToContacts.Enabled = false;
            this.QuickAttachToContacts.Image = ((System.Drawing.Image)(resources.GetObject("QuickAttachToContacts.Image")));
            this.QuickAttachToContacts.Label = "Quick Attach to Contacts";
            this.QuickAttachToContacts.Name = "QuickAttachToContacts";
            this.QuickAttachToContacts.ScreenTip = "Create history from each selected email";
            this.QuickAttachToContacts.ShowImage = true;
            this.QuickAttachToContacts.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.QuickAttachToContacts_Click);
            // 
            // ScheduleActivity
            // 
            this.ScheduleActivity.Enabled = false;
            this.ScheduleActivity.Label = "Schedule Activity";
            this.ScheduleActivity.Name = "ScheduleActivity";
            this.ScheduleActivity.ShowImage = true;
            this.ScheduleActivity.Visible = false;
            this.ScheduleActivity.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.ScheduleActivity_Click);
            // 
            // Preferences
            // 
            this.Preferences.Items.Add(this.SynchronizeNow);
            this.Preferences.Items.Add(this.ChangePreferences);
            this.Preferences.Label = "Settings";
            this.Preferences.Name = "Preferences";
            // 
            // SynchronizeNow
            // 
            this.SynchronizeNow.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.SynchronizeNow.Enabled = false;
            this.SynchronizeNow.Image = ((System.Drawing.Image)(resources.GetObject("SynchronizeNow.Image")));
            this.SynchronizeNow.Label = "Synchronize Now";
            this.SynchronizeNow.Name = "SynchronizeNow";
            this.SynchronizeNow.ShowImage = true;
            this.SynchronizeNow.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.SynchronizeNow_Click);
            // 
            // ChangePreferences
            // 
            this.ChangePreferences.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.ChangePreferences.Enabled = false;
            this.ChangePreferences.Image = ((System.Drawing.Image)(resources.GetObject("ChangePreferences.Image")));
            this.ChangePreferences.Label = "Change Preferences";
            this.ChangePreferences.Name = "ChangePreferences";
            this.ChangePreferences.ShowImage = true;
            this.ChangePreferences.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.ChangePreferences_Click);
            // 
            // grpInfo
            // 
            this.grpInfo.Items.Add(this.btnLearnMore);
            this.grpInfo.Label = "Help";
            this.grpInfo.Name = "grpInfo";
            // 
            // btnLearnMore
            // 
            this.btnLearnMore.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnLearnMore.Image = ((System.Drawing.Image)(resources.GetObject("btnLearnMore.Image")));
            this.btnLearnMore.Label = "Learn More";
            this.btnLearnMore.Name = "btnLearnMore";
            this.btnLearnMore.ShowImage = true;
            this.btnLearnMore.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnLearnMore_Click);
            // 
            // group1
            // 
            this.group1.Items.Add(this.btnAddressBook);
            this.group1.Name = "group1";
            // 
            // btnAddressBook
            // 
            this.btnAddressBook.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnAddressBook.Image = ((System.Drawing.Image)(resources.GetObject("btnAddressBook.Image")));
            this.btnAddressBook.Label = "Address Book";
            this.btnAddressBook.Name = "btnAddressBook";
            this.btnAddressBook.ShowImage = true;
            this.btnAddressBook.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAddressBook_Click);
            // 
            // ActRibbon
            // 
            this.Name = "ActRibbon";
            this.RibbonType = "Microsoft.Outlook.Explorer";
            this.Tabs.Add(this.ActTab);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.ActRibbon_Load);
            this.ActTab.ResumeLayout(false);
            this.ActTab.PerformLayout();
            this.Contacts.ResumeLayout(false);
            this.Contacts.PerformLayout();
            this.Activities.ResumeLayout(false);
            this.Activities.PerformLayout();
            this.Preferences.ResumeLayout(false);
            this.Preferences.PerformLayout();
            this.grpInfo.ResumeLayout(false);
            this.grpInfo.PerformLayout();
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
            this.ResumeLayout(false);
        }

        internal System.Windows.Forms.ImageList imageList1;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab ActTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup Contacts;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton CreateContact;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton CreateActivity;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup Activities;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton AttachToContacts;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton QuickAttachToContacts;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton ScheduleActivity;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup Preferences;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton SynchronizeNow;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton ChangePreferences;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpInfo;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnLearnMore;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAddressBook;
    }
}
