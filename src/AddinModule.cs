/*
 * Outlook add-in that holds outgoing mail until the next allowed sending window and lets the user
 * release a held message early. At startup it finds the Outbox, Drafts and default Calendar, and
 * makes sure a calendar subfolder holds a weekday recurring appointment whose occurrences define
 * the windows. When mail is sent, a message that is not high importance and has no delivery time
 * yet gets a deferred delivery time at the next occurrence start, a marker property and a subject
 * tag. A context-menu button, shown only for a single item in the Outbox, clears the deferral,
 * sets the marker so the send handler lets the item pass, and sends it again.
 */
using Microsoft.Win32;
using outl = Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Assemblies;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using System.Reflection;

namespace OffHours
{
	/// <summary>
	///   The main ADX add-in class.
	///   
	///	  The Designer allows you to add event handlers for UI elements,
	///   Outlook events and explorers and inspectors wrappers.
	///   Use the Code Editor to add the event handler implementation.
	/// </summary>

	[ProgId("OffHours.AddinModule")]
	[Guid("88B31A1C-11ED-4DCD-BAAC-993002E05957")]
	public class AddinModule : ADXAddinModule
	{
		#region ADXAddinModule overrides
		private System.ComponentModel.IContainer components;
		private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookAppEvents1;
		private AddinExpress.MSO.ADXRibbonContextMenu adxRibbonContextMenu1;
		private AddinExpress.MSO.ADXRibbonButton adxRibbonContextMenuButton;
		private AddinExpress.MSO.ADXRibbonMenuSeparator adxRibbonContextMenuSeparator;
		private AddinExpress.MSO.ADXTaskPane adxTaskPane1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The button and separator both go before the built-in Copy entry of the mail item context
		/// menu in explorer windows; whether the button shows is decided at run time by the
		/// PropertyChanging handler.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			adxOutlookAppEvents1 = new AddinExpress.MSO.ADXOutlookAppEvents(components);
			adxRibbonContextMenu1 = new AddinExpress.MSO.ADXRibbonContextMenu(components);
			adxRibbonContextMenuButton = new AddinExpress.MSO.ADXRibbonButton(components);
			adxRibbonContextMenuSeparator = new AddinExpress.MSO.ADXRibbonMenuSeparator(components);
			adxTaskPane1 = new AddinExpress.MSO.ADXTaskPane(components);
			// 
			// adxOutlookAppEvents1
			// 
			this.adxOutlookAppEvents1.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(this.adxOutlookAppEvents1_ItemSend);
			// 
			// adxRibbonContextMenu1
			// 
			this.adxRibbonContextMenu1.ContextMenuNames.AddRange(new string[] {
			"Outlook.Explorer.ContextMenuMailItem"});
			this.adxRibbonContextMenu1.Controls.Add(this.adxRibbonContextMenuButton);
			this.adxRibbonContextMenu1.Controls.Add(this.adxRibbonContextMenuSeparator);
			this.adxRibbonContextMenu1.Ribbons = AddinExpress.MSO.ADXRibbons.olRibbonExplorer;
			// 
			// adxRibbonContextMenuButton
			// 
			this.adxRibbonContextMenuButton.Caption = "Send now";
			this.adxRibbonContextMenuButton.Id = "adxRibbonButton_c2c30fc149e74f3c94f85d4305a810d2";
			this.adxRibbonContextMenuButton.ImageMso = "SendUpdate";
			this.adxRibbonContextMenuButton.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxRibbonContextMenuButton.InsertBeforeId = "Copy";
			this.adxRibbonContextMenuButton.Ribbons = AddinExpress.MSO.ADXRibbons.olRibbonExplorer;
			this.adxRibbonContextMenuButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonContextMenuButton_OnClick);
			this.adxRibbonContextMenuButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRibbonContextMenuButton_PropertyChanging);
			// 
			// adxRibbonContextMenuSeparator
			// 
			this.adxRibbonContextMenuSeparator.Caption = "adxRibbonMenuSeparator1";
			this.adxRibbonContextMenuSeparator.Id = "adxRibbonMenuSeparator_19d3aa4877f246bba2948f690cd2e11e";
			this.adxRibbonContextMenuSeparator.InsertBeforeId = "Copy";
			this.adxRibbonContextMenuSeparator.Ribbons = AddinExpress.MSO.ADXRibbons.olRibbonExplorer;
			// 
			// adxTaskPane1
			// 
			this.adxTaskPane1.ControlProgID = "";
            this.adxTaskPane1.DockPosition = AddinExpress.MSO.ADXCTPDockPosition.msoCTPDockPositionBottom;
            this.adxTaskPane1.Height = 100;
            this.adxTaskPane1.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
			this.adxTaskPane1.Title = "Panel1";
            this.adxTaskPane1.Width = 300;
			// 
			// AddinModule
			// 
			this.AddinName = "OffHours (DEMO)";
            this.Description = "https://www.garnovo.example/offhoursaddin.shtml";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.TaskPanes.Add(this.adxTaskPane1);
			this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
			this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
		}
		#endregion

		/// <summary>
		/// Prefix added to the subject of deferred mail; it is searched for case-insensitively, so
		/// it is added only once.
		/// </summary>
		const string demoTag = "[OffHours DEMO]";
		/// <summary>
		/// Name of the calendar subfolder that is matched case-insensitively under the default
		/// calendar and created when absent.
		/// </summary>
		const string OffHoursCalendarFolderName = "AllowedToSend";
		/// <summary>
		/// Subject that marks the schedule appointment; the startup check and the occurrence search
		/// both filter on it with Restrict.
		/// </summary>
		const string OffHoursRecurringAppointment = "AllowedToSend";
		Microsoft.Win32.RegistryKey rkey = Registry.CurrentUser;
		/// <summary>
		/// Used only in the error message when the subfolder cannot be created; startup replaces it
		/// with the real calendar path.
		/// </summary>
		string sDefaultCalendarFolderPath = "Calendar";
		/// <summary>
		/// Value written to the marker property; the handlers only test whether the property
		/// exists, never its content.
		/// </summary>
		const string sPropValue = "HandledByOffHoursAddin";
		/// <summary>
		/// Stays null if the Outbox cannot be read, which keeps the context-menu button hidden.
		/// </summary>
		string sOutboxFolderEntryID = null;
		outl.MAPIFolder oDrafts = null, OffHoursCalFolder = null, oCalendar = null;
		/// <summary>
		/// Deferred delivery times are compared to this by year only, to tell whether a deferral is
		/// set, and SendIt assigns it to clear one.
		/// </summary>
		DateTime noDelay = DateTime.Parse("1/1/4501 12:00:00 AM");

		public AddinModule()
		{
			Application.EnableVisualStyles();
			InitializeComponent();
		}

		public override IContainer GetContainer()
		{
			if (components == null)
				components = new Container();
			return components;
		}

		[ComRegisterFunction]
		public static void AddinRegister(Type t)
		{
			ADXRegister(t);
		}

		[ComUnregisterFunction]
		public static void AddinUnregister(Type t)
		{
			ADXUnregister(t);
		}

		public override void UninstallControls()
		{
			base.UninstallControls();
		}

		public static new AddinModule CurrentInstance
		{
			get { return ADXAddinModule.CurrentInstance as AddinModule; }
		}
		public new outl._Application OutlookApp
		{
			get { return HostApplication as outl._Application; }
		}

		/// <summary>
		/// Every lookup is wrapped so a failure leaves its field null instead of aborting startup.
		/// If the calendar cannot be read, CreateFolder gets null, its caught exception makes it
		/// return null, and the user sees the folder error.
		/// </summary>
		private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
		{
			outl.MAPIFolder  oCalFolder = null;
			outl.Folders oFolders = null;
			outl.NameSpace OlNameSpace = null;
			try { OlNameSpace = this.OutlookApp.GetNamespace("MAPI"); }
			catch { ;}
			if (OlNameSpace != null)
			{
				try
				{
					oCalFolder = OlNameSpace.GetDefaultFolder(outl.OlDefaultFolders.olFolderOutbox);
					sOutboxFolderEntryID = oCalFolder.EntryID;
				}
				catch { ;}
				try { oDrafts = OlNameSpace.GetDefaultFolder(outl.OlDefaultFolders.olFolderDrafts); }
				catch { ;}
				oCalFolder = null;
				try { oCalFolder = OlNameSpace.GetDefaultFolder(outl.OlDefaultFolders.olFolderCalendar); }
				catch { ;}
				if (oCalFolder != null)
				{
					oCalendar = oCalFolder;
					sDefaultCalendarFolderPath = oCalFolder.FolderPath;
					try { oFolders = oCalFolder.Folders; }
					catch { ;}
					if (oFolders != null)
					{
						// Stops at the first subfolder whose name matches case-insensitively.
						foreach (outl.MAPIFolder oC in oFolders)
						{
							if (string.Compare(oC.Name, OffHoursCalendarFolderName, true) == 0)
							{
								OffHoursCalFolder = oC;
								break;
							}
						}
						oFolders = null;
					}
				}
				if (OffHoursCalFolder == null) { OffHoursCalFolder = CreateFolder(oCalFolder, OffHoursCalendarFolderName); }
				if (OffHoursCalFolder != null)
				{
					outl.Items oItems = null;
					outl.Items oAppItems = null;
					try { oItems = OffHoursCalFolder.Items; }
					catch { ;}
					if (oItems != null)
					{
						// With recurrences excluded, a recurring series is counted once, through
						// its master item.
						oItems.IncludeRecurrences = false;
						string rp = "[Subject]='" + OffHoursRecurringAppointment + "'";
						oAppItems = oItems.Restrict(rp);
						if (oAppItems != null)
						{
							if (oAppItems.Count < 1)
							{
								CreateRecurringAppointment(OffHoursCalFolder);
								oAppItems = null;
								// The query is run again to confirm the save worked; if it is
								// still empty, the user is told.
								oAppItems = oItems.Restrict(rp);
								if (oAppItems.Count < 1)
								{
									string msg = "Cannot create recurring appointment '" + OffHoursRecurringAppointment + "'.";
									MessageBox.Show(msg, "OffHours", MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
							}
							oAppItems = null;
						}
						oItems = null;
					}
				}
				else
				{
					string msg = "Cannot create folder '" + sDefaultCalendarFolderPath + @"\" + OffHoursCalendarFolderName + "'.";
					MessageBox.Show(msg, "OffHours", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				oCalFolder = null;
				OlNameSpace = null;
			}
		}

		/// <summary>
		/// Decision table: high-importance mail is left alone. If a deferral already exists, or the
		/// marker is present, the marker is removed and nothing else changes. Only a message with
		/// no deferral and no marker, not yet submitted, gets the marker, a computed delivery time
		/// and the subject tag.
		/// </summary>
		private void adxOutlookAppEvents1_ItemSend(object sender, AddinExpress.MSO.ADXOlItemSendEventArgs e)
		{
			string sProp = null;
			if (e.Item is outl._MailItem)
			{
				outl._MailItem oMailItem = null;
				try { oMailItem = e.Item as outl._MailItem; }
				catch { ;}
				if (oMailItem != null)
				{
					outl.PropertyAccessor oMailItemPA = oMailItem.PropertyAccessor;
					if (oMailItem.Importance != outl.OlImportance.olImportanceHigh)
					{
						bool bRemoveFlag = true;
						if (oMailItem.DeferredDeliveryTime.Year == noDelay.Year)
						{
							try { sProp = oMailItemPA.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x6555001E") as string; }
							catch { ;}
							// A present marker means SendIt released this item, so it must go out
							// now and is not deferred again.
							if (sProp == null)
							{
								bRemoveFlag = false;
								if (!oMailItem.Submitted)
								{
									try { oMailItemPA.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x6555001E", sPropValue); }
									catch { ;}

									// The no-delay value is passed in, so the item keeps it when
									// the current time lies inside a window.
									oMailItem.DeferredDeliveryTime = GetDeferredDeliveryTimeBasedOnRecurrentAppointment(oMailItem.DeferredDeliveryTime);

									if (string.IsNullOrEmpty(oMailItem.Subject)) { oMailItem.Subject = demoTag; }
									else
									{
										if (!(oMailItem.Subject.IndexOf(demoTag, StringComparison.OrdinalIgnoreCase) >= 0)) { oMailItem.Subject = demoTag + " " + oMailItem.Subject.Trim(); }
									}
								}
							}
						}
						if (bRemoveFlag) { try { oMailItemPA.DeleteProperty("http://schemas.microsoft.com/mapi/proptag/0x6555001E"); } catch { ;} }
					}
					oMailItem = null;
				}
			}
		}

		/// <summary>
		/// Returns the start of the first schedule occurrence after now, or cddt unchanged. Example
		/// with Monday to Friday 08:00 to 17:00: on Monday at 19:00, Monday's occurrence has ended,
		/// so the next one gives Tuesday 08:00; on Monday at 10:00, Monday's occurrence is still
		/// running, so the loop breaks and cddt is returned.
		/// </summary>
		internal DateTime GetDeferredDeliveryTimeBasedOnRecurrentAppointment(DateTime cddt)
		{
			DateTime newcddt = cddt;
			DateTime dtNow = DateTime.Now;

			if (OffHoursCalFolder != null)
			{
				outl.AppointmentItem oAppItem = null;
				outl.Items oItems = null;
				outl.Items oAppItems = null;
				try { oItems = OffHoursCalFolder.Items; }
				catch { ;}
				if (oItems != null)
				{
					// Including recurrences and sorting on Start before Restrict makes the
					// occurrences come back individually in date order.
					oItems.IncludeRecurrences = true;
					oItems.Sort("[Start]");
					string rp = "[Subject]='" + OffHoursRecurringAppointment + "'" + "  And [Start] >= '" + DateTime.Now.Date.ToString("g") + "'";
					oAppItems = oItems.Restrict(rp);
					// At most 60 occurrences are examined, items 1 to iCount of the 1-based list.
					int iCount = 60;
					if (oAppItems.Count < iCount) { iCount = oAppItems.Count; }
					for (int i = 1; i <= iCount; i++)
					{
						oAppItem = null;
						try { oAppItem = oAppItems[i] as outl.AppointmentItem; }
						catch { ;}
						if (oAppItem != null)
						{
							if (DateTime.Compare(dtNow, oAppItem.Start) < 0)
							{
								newcddt = oAppItem.Start;
								break;
							}
							// Now falls inside this occurrence, so sending is allowed immediately
							// and no new time is chosen.
							if (DateTime.Compare(dtNow, oAppItem.End) < 0) { break; }
						}
						else
						{
							// Also reached when an entry at this index is not an appointment.
							string msg = "There is no '" + OffHoursRecurringAppointment + "' recurring appointment in the folder '" + OffHoursCalFolder.FolderPath + "'.";
							MessageBox.Show(msg, "OffHours", MessageBoxButtons.OK, MessageBoxIcon.Error);
							break;
						}
					}
					oAppItem = null;
					oItems = null;
				}
			}
			return newcddt;
		}
		/// <summary>
		/// Returns null when the parent or its Folders collection cannot be read, including when
		/// oFC is null.
		/// </summary>
		private outl.MAPIFolder CreateFolder(outl.MAPIFolder oFC, string Name)
		{
			outl.Folders oFis = null;
			outl.MAPIFolder oFD = null;
			try { oFis = oFC.Folders; }
			catch { ;}
			if (oFis != null)
			{
				oFD = oFis.Add(Name, Missing.Value);
				oFD.Description = "This folder is created by Outlook add-in 'OffHours' to store the schedule.";
				oFis = null;
			}
			return oFD;
		}
		/// <summary>
		/// Weekly on weekdays every week from today, with times taken from the user's calendar
		/// work-hours settings; the reminder is turned off.
		/// </summary>
		private void CreateRecurringAppointment(outl.MAPIFolder oF)
		{
			outl.AppointmentItem oAppItem = oF.Items.Add(Missing.Value) as outl.AppointmentItem;
			oAppItem.Subject = OffHoursRecurringAppointment;
			oAppItem.Body = "This recurring appointment is used by Outlook add-in 'OffHours'. Please do not change the title '" + OffHoursRecurringAppointment + "' of this appointment.";
			outl.RecurrencePattern oRP = oAppItem.GetRecurrencePattern();
			oRP.RecurrenceType = outl.OlRecurrenceType.olRecursWeekly;
			oRP.DayOfWeekMask = outl.OlDaysOfWeek.olMonday | outl.OlDaysOfWeek.olTuesday | outl.OlDaysOfWeek.olWednesday | outl.OlDaysOfWeek.olThursday | outl.OlDaysOfWeek.olFriday;
			oRP.Interval = 1;
			oRP.PatternStartDate = DateTime.Now;
			oRP.StartTime = StartEndTime("CalDefStart");
			oRP.EndTime = StartEndTime("CalDefEnd");
			oAppItem.ReminderSet = false;
			oAppItem.Save();
		}
		/// <summary>
		/// Falls back to 08:00 for CalDefStart and 17:00 otherwise. The registry value is minutes
		/// since midnight: 510 gives Floor(510 / 60) = 8 and 510 % 60 = 30, so the string "08:30"
		/// is parsed as today at 08:30.
		/// </summary>
		private DateTime StartEndTime(string ValueName)
		{
			DateTime dt = DateTime.Parse("5:00:00 PM");
			if (ValueName == "CalDefStart") { dt = DateTime.Parse("8:00:00 AM"); }
			// A version such as "16.0.x" yields "16", so the key becomes the 16.0 Outlook calendar
			// options path under the current user.
			string sVersion = this.OutlookApp.Version.Substring(0, 2);
			if (!string.IsNullOrEmpty(sVersion))
			{
				string sKeyName = @"Software\Microsoft\Office\" + sVersion + @".0\Outlook\Options\Calendar";
				RegistryKey key = null;
				try { key = rkey.OpenSubKey(sKeyName); }
				catch { ;}
				if (key != null)
				{
					double dValue = -1.0;
					try { dValue = Convert.ToDouble(key.GetValue(ValueName, -1)); key.Close(); }
					catch { ;}
					if (dValue >= 0)
					{
						try
						{
							string sTime = string.Format("{0:00}:{1:00}", Math.Floor(dValue / 60), (dValue % 60));
							dt = DateTime.Parse(sTime);
						}
						catch { ;}
					}
				}
			}
			return dt;
		}
		/// <summary>
		/// Answers the visibility query by hiding the button first, then showing it only when
		/// exactly one item is selected and the explorer's current folder has the Outbox entry ID,
		/// compared case-insensitively.
		/// </summary>
		private void adxRibbonContextMenuButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
		{
            string sSrcFID;
			if (e.PropertyType == ADXRibbonControlPropertyType.rcpVisible)
			{
				this.adxRibbonContextMenuButton.Visible = false;
				sSrcFID = null;
				outl.Selection oSel = null;
				try { oSel = e.Context as outl.Selection; } catch { ;}
				if (oSel != null && oSel.Count == 1)
				{
					outl.MAPIFolder oF = null;
					outl.Explorer oE = null;
					try
					{
						oE = oSel.Parent as outl.Explorer;
						oF = oE.CurrentFolder;
						sSrcFID = oF.EntryID;
					}
					catch { ;}
					oE = null;
					oF = null;
					if (!string.IsNullOrEmpty(sOutboxFolderEntryID) && string.Compare(sSrcFID, sOutboxFolderEntryID, true) == 0)
					{
						this.adxRibbonContextMenuButton.Visible = true;
					}
				}
				oSel = null;
			}
		}

		private void adxRibbonContextMenuButton_OnClick(object sender, IRibbonControl control, bool pressed)
		{
			SendIt(sender, control, true);
		}
		/// <summary>
		/// Acts only on a single selected mail item that is unsent and has a deferral. Before
		/// anything changes it saves the deferral time and the marker state, so a failed send can
		/// restore them.
		/// </summary>
		void SendIt(object sender, IRibbonControl control, bool blnShowWarning)
		{
			outl._MailItem Mail = null;
            object o = null;
            try { o = control.Context; }
            catch { ;}
            if (o is outl.Selection)
			{
				outl.Selection oSel = null;
                try { oSel = control.Context as outl.Selection; }
                catch { ; }
                if (oSel != null && oSel.Count == 1)
				{
					try { Mail = oSel[1] as outl._MailItem; }
					catch { ;}
				}
				oSel = null;
			}
			if (Mail != null)
			{
				DateTime dtDeferredDeliveryTime = Mail.DeferredDeliveryTime;
				outl.PropertyAccessor oMailItemPA = Mail.PropertyAccessor;
				string sOldPropValue = null;
				try { sOldPropValue = oMailItemPA.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x6555001E") as string; }
				catch { ;}

				if (!Mail.Sent && Mail.DeferredDeliveryTime.Year != noDelay.Year)
				{
					bool bCanContinue = true;
					if (blnShowWarning)
					{
						string sMsg = "Are you sure you want to send this message now?";
						if (!string.IsNullOrEmpty(Mail.Subject)) { sMsg = "Are you sure you want to send the message" + "\r" + "with subject \"" + Mail.Subject.Replace('"', '"') + "\" now?"; }
						DialogResult dr = MessageBox.Show(sMsg, "OffHours", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
						bCanContinue = (dr == DialogResult.Yes);
					}
					if (!bCanContinue)
					{
						try { Mail.Send(); }
						catch { ;}
					}
					else
					{
						// Clearing the deferral and making sure the marker exists means the send
						// handler will remove the marker and let the mail through without
						// deferring it again.
						Mail.DeferredDeliveryTime = noDelay;
						string sNewPropValue = null;
						try { sNewPropValue = oMailItemPA.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x6555001E") as string; }
						catch { ;}
						if (sNewPropValue == null)
						{
							try { oMailItemPA.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x6555001E", sPropValue); }
							catch { ;}
						}

						// A message sitting in the Outbox is moved to Drafts first, and Send is
						// then called on the item that Move returns.
						outl.MAPIFolder pF = Mail.Parent as outl.MAPIFolder;
						if (string.Compare(pF.EntryID, sOutboxFolderEntryID, true) == 0)
						{
							try { Mail = Mail.Move(oDrafts) as outl._MailItem; }
							catch { ;}
						}
						try { Mail.Send(); }
						catch (System.Exception ex)
						{
							string exm = null;
							try { exm = ex.Message; }
							catch { ;}
							if (!string.IsNullOrEmpty(exm))
							{
								MessageBox.Show(exm, "OffHours", MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
							// On failure the original deferral is restored, and the marker goes
							// back to its earlier state, absent or set, before the item is saved.
							Mail.DeferredDeliveryTime = dtDeferredDeliveryTime;
							if (sOldPropValue == null)
							{
								try { oMailItemPA.DeleteProperty("http://schemas.microsoft.com/mapi/proptag/0x6555001E"); }
								catch { ;}
							}
							else
							{
								try { oMailItemPA.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x6555001E", sPropValue); }
								catch { ;}
							}
							Mail.Save();
						}
					}
				}
			}
			Mail = null;
            o = null;
		}

		private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
		{
			// With the schedule folder cleared, any later time calculation returns its input
			// unchanged.
			oDrafts = null;
			OffHoursCalFolder = null;
		}
	}
}
