/*
 * Drives OffHours.AddinModule through the two stubs the way Outlook would, with each test building
 * a fresh in-memory mailbox. Mailbox seeds Calendar\allowedToSend with AllowedToSend appointments,
 * Start connects and starts the module, and Send composes and sends a mail so the module's
 * ItemSend handler runs on it. Menu and ClickSendNow act out the mail context menu and the Send
 * now click. Answer presses MessageBox buttons from a timer while the module waits in the dialog.
 * The tests share HKCU registry keys and modal dialogs, so they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using OffHours;
using Xunit;
using outl = Microsoft.Office.Interop.Outlook;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AddinTests
{
	/// <summary>
	/// The add-in's marker property. It is absent from a mail's PropertyAccessor until set, and the
	/// stub's GetProperty then throws KeyNotFoundException.
	/// </summary>
	const string sMarker = "http://schemas.microsoft.com/mapi/proptag/0x6555001E";
	/// <summary>
	/// xUnit makes a new instance for each test, so each test uses one fixed now both to build its
	/// schedule and in its expected times.
	/// </summary>
	readonly DateTime dtNow = DateTime.Now;

	static outl.MAPIFolder Folder(outl._Application oApp, outl.OlDefaultFolders f)
	{
		return oApp.GetNamespace("MAPI").GetDefaultFolder(f);
	}

	static List<outl.AppointmentItem> Schedule(outl._Application oApp)
	{
		// Single asserts that the Calendar has exactly one subfolder. IncludeRecurrences stays
		// off, so a series counts as one item.
		outl.MAPIFolder oFolder = Folder(oApp, outl.OlDefaultFolders.olFolderCalendar).Folders.Cast<outl.MAPIFolder>().Single();
		return Enumerable.Range(1, oFolder.Items.Count).Select(i => (outl.AppointmentItem)oFolder.Items[i]).ToList();
	}

	/// <summary>
	/// A mailbox whose Calendar\allowedToSend folder already holds the given AllowedToSend
	/// appointments, or a fresh mailbox when none are given.
	/// </summary>
	static outl._Application Mailbox(params Action<outl.AppointmentItem>[] schedule)
	{
		outl._Application oApp = new outl._Application();
		// With no schedule, no folder is made, so a startup test sees only what the add-in
		// creates.
		if (schedule.Length > 0)
		{
			outl.MAPIFolder oFolder = Folder(oApp, outl.OlDefaultFolders.olFolderCalendar).Folders.Add("allowedToSend", null);
			foreach (Action<outl.AppointmentItem> set in schedule)
			{
				outl.AppointmentItem oAppItem = (outl.AppointmentItem)oFolder.Items.Add(null);
				oAppItem.Subject = "AllowedToSend";
				set(oAppItem);
				oAppItem.Save();
			}
		}
		return oApp;
	}

	static Action<outl.AppointmentItem> Daily(DateTime dtStart)
	{
		return a =>
		{
			outl.RecurrencePattern oRP = a.GetRecurrencePattern();
			// 127 sets all seven day bits (1 + 2 + ... + 64), giving a daily one-hour window that
			// starts at dtStart's time of day.
			oRP.DayOfWeekMask = (outl.OlDaysOfWeek)127;
			oRP.Interval = 1;
			oRP.PatternStartDate = DateTime.Today;
			oRP.StartTime = dtStart;
			oRP.EndTime = dtStart.AddHours(1);
		};
	}

	static Action<outl.AppointmentItem> Once(DateTime dtStart, DateTime dtEnd)
	{
		// Sets no recurrence pattern, so the stub's Occurrences yields just this appointment.
		return a => { a.Start = dtStart; a.End = dtEnd; };
	}

	static AddinModule Start(outl._Application oApp)
	{
		AddinModule oModule = new AddinModule();
		oModule.OnConnection(oApp);
		oModule.OnStartupComplete();
		return oModule;
	}

	static outl._MailItem Send(outl._Application oApp, string sSubject, Action<outl._MailItem> set = null)
	{
		outl._MailItem oMail = oApp.CreateMail();
		// A recipient is needed; the stub's Send throws when To is empty.
		oMail.To = "someone@example.com";
		oMail.Subject = sSubject;
		// Runs before Send, so ItemSend handlers see the importance or deferral set here.
		if (set != null) { set(oMail); }
		oMail.Send();
		return oMail;
	}

	static bool HasMarker(outl._MailItem oMail)
	{
		// Maps the stub's KeyNotFoundException for an absent marker to false.
		try { return oMail.PropertyAccessor.GetProperty(sMarker) != null; }
		catch { return false; }
	}

	static outl.Selection Select(outl.MAPIFolder oFolder, params object[] items)
	{
		return new outl.Selection(new outl.Explorer { CurrentFolder = oFolder }, items);
	}

	static List<ADXRibbonControl> Menu(AddinModule oModule, outl.Selection oSel)
	{
		return oModule.OnContextMenu("Outlook.Explorer.ContextMenuMailItem", ADXRibbons.olRibbonExplorer, oSel);
	}

	static void ClickSendNow(AddinModule oModule, outl.Selection oSel)
	{
		oModule.OnAction(Menu(oModule, oSel).Single(c => c.Caption == "Send now").Id, oSel);
	}

	/// <summary>
	/// Runs act, pressing in each MessageBox that it shows the next of the buttons; returns the
	/// texts of the dialogs answered.
	/// </summary>
	static List<string> Answer(Action act, params string[] buttons)
	{
		List<string> texts = new List<string>();
		// A Windows Forms Timer ticks through the message loop that a modal MessageBox runs, so
		// Tick fires while act is blocked in the dialog.
		Timer oTimer = new Timer { Interval = 100 };
		oTimer.Tick += (s, e) =>
		{
			// ToList copies OpenForms because clicking a button closes the form and changes the
			// collection.
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			{
				// texts.Count indexes the next button to press, so the nth dialog gets
				// buttons[n-1]. Once the list runs out, no more buttons are pressed.
				Button b = f.Controls.OfType<Button>().FirstOrDefault(c => texts.Count < buttons.Length && c.Text == buttons[texts.Count]);
				if (b == null) { continue; }
				// Reads the dialog's text by reflection from the form's non-public field
				// msgbox_text.
				texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
				b.PerformClick();
			}
		};
		oTimer.Start();
		act();
		oTimer.Stop();
		return texts;
	}

	[Fact]
	public void StartupCreatesScheduleFromWorkingHours()
	{
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook\Options\Calendar"))
		{
			// CalDefStart 540 is in minutes past midnight: 540 / 60 = 9, the 9:00 asserted below.
			key.SetValue("CalDefStart", 540);
			key.DeleteValue("CalDefEnd", false);
		}
		outl._Application oApp = Mailbox();
		Start(oApp);
		Assert.Equal(@"\\Mailbox\Calendar\AllowedToSend", Folder(oApp, outl.OlDefaultFolders.olFolderCalendar).Folders.Cast<outl.MAPIFolder>().Single().FolderPath);
		outl.RecurrencePattern oRP = Schedule(oApp).Single().GetRecurrencePattern();
		Assert.Equal(outl.OlRecurrenceType.olRecursWeekly, oRP.RecurrenceType);
		// 62 = 2 + 4 + 8 + 16 + 32, Monday to Friday in the stub's OlDaysOfWeek.
		Assert.Equal((outl.OlDaysOfWeek)62, oRP.DayOfWeekMask);
		Assert.Equal(new TimeSpan(9, 0, 0), oRP.StartTime.TimeOfDay);
		// CalDefEnd is missing, so the end falls back to 5 PM.
		Assert.Equal(new TimeSpan(17, 0, 0), oRP.EndTime.TimeOfDay);
	}

	[Fact]
	public void StartupFindsExistingScheduleInAnyCase()
	{
		outl._Application oApp = Mailbox(Daily(dtNow));
		Start(oApp);
		// The folder keeps its lowercase name, and Assert.Single in Schedule shows that no second
		// appointment was added.
		Assert.Equal("allowedToSend", Folder(oApp, outl.OlDefaultFolders.olFolderCalendar).Folders.Cast<outl.MAPIFolder>().Single().Name);
		Assert.Single(Schedule(oApp));
	}

	[Fact]
	public void MailOutsideWindowsIsHeldUntilNextWindow()
	{
		// The only window opens two hours from now, so a mail sent now is deferred to that
		// window's start.
		outl._Application oApp = Mailbox(Daily(dtNow.AddHours(2)));
		Start(oApp);
		outl._MailItem oMail = Send(oApp, "Hello");
		outl._MailItem oTagged = Send(oApp, "[offhours demo] Hi");
		Assert.Equal(Folder(oApp, outl.OlDefaultFolders.olFolderOutbox), oMail.Parent);
		Assert.Equal(dtNow.AddHours(2), oMail.DeferredDeliveryTime);
		Assert.Equal("[OffHours DEMO] Hello", oMail.Subject);
		// A subject that already carries the tag, in any case, is left as it is.
		Assert.Equal("[offhours demo] Hi", oTagged.Subject);
		Assert.Equal("HandledByOffHoursAddin", oMail.PropertyAccessor.GetProperty(sMarker));
	}

	[Fact]
	public void SingleWindowLeftHoldsMail()
	{
		outl._Application oApp = Mailbox(Once(dtNow.AddHours(1), dtNow.AddHours(2)));
		Start(oApp);
		Assert.Equal(dtNow.AddHours(1), Send(oApp, "Hello").DeferredDeliveryTime);
	}

	[Fact]
	public void MailInsideWindowGoesAtOnce()
	{
		// The window runs from midnight to an hour from now and so contains now. The mail keeps
		// its default deferral and the stub sends it to Sent Items.
		outl._Application oApp = Mailbox(Once(DateTime.Today, dtNow.AddHours(1)));
		Start(oApp);
		outl._MailItem oMail = Send(oApp, "Hello");
		Assert.True(oMail.Sent);
		Assert.Equal(Folder(oApp, outl.OlDefaultFolders.olFolderSentMail), oMail.Parent);
	}

	[Fact]
	public void UrgentOrScheduledMailIsUntouched()
	{
		outl._Application oApp = Mailbox(Daily(dtNow.AddHours(2)));
		Start(oApp);
		outl._MailItem oUrgent = Send(oApp, "Urgent", m => m.Importance = outl.OlImportance.olImportanceHigh);
		// Neither a high-importance mail nor one the sender already deferred gets a new time, a
		// tag or the marker.
		outl._MailItem oScheduled = Send(oApp, "Later", m => m.DeferredDeliveryTime = dtNow.AddDays(3));
		Assert.True(oUrgent.Sent);
		Assert.Equal("Urgent", oUrgent.Subject);
		Assert.Equal("Later", oScheduled.Subject);
		Assert.Equal(dtNow.AddDays(3), oScheduled.DeferredDeliveryTime);
		Assert.False(HasMarker(oUrgent) || HasMarker(oScheduled));
	}

	[Fact]
	public void SendNowShownOnlyForOneOutboxItem()
	{
		outl._Application oApp = Mailbox(Daily(dtNow.AddHours(2)));
		AddinModule oModule = Start(oApp);
		outl._MailItem oMail = Send(oApp, "Hello");
		outl.MAPIFolder oOutbox = Folder(oApp, outl.OlDefaultFolders.olFolderOutbox);
		Assert.Contains(Menu(oModule, Select(oOutbox, oMail)), c => c.Caption == "Send now");
		Assert.DoesNotContain(Menu(oModule, Select(Folder(oApp, outl.OlDefaultFolders.olFolderDrafts), oMail)), c => c.Caption == "Send now");
		// Both mails are held in the Outbox, but a two-item selection hides Send now.
		Assert.DoesNotContain(Menu(oModule, Select(oOutbox, oMail, Send(oApp, "Other"))), c => c.Caption == "Send now");
	}

	[Fact]
	public void SendNowSendsHeldMailAfterYes()
	{
		outl._Application oApp = Mailbox(Daily(dtNow.AddHours(2)));
		AddinModule oModule = Start(oApp);
		outl._MailItem oMail = Send(oApp, "Hello");
		List<string> texts = Answer(() => ClickSendNow(oModule, Select(Folder(oApp, outl.OlDefaultFolders.olFolderOutbox), oMail)), "Yes");
		Assert.Contains("[OffHours DEMO] Hello", texts.Single());
		Assert.True(oMail.Sent);
		Assert.Equal(Folder(oApp, outl.OlDefaultFolders.olFolderSentMail), oMail.Parent);
		// Year 4501, the stub's default, means the deferral was cleared, so the stub's Send
		// delivered the mail at once.
		Assert.Equal(4501, oMail.DeferredDeliveryTime.Year);
		Assert.False(HasMarker(oMail));
	}

	[Fact]
	public void SendNowAnsweredNoKeepsMailHeld()
	{
		outl._Application oApp = Mailbox(Daily(dtNow.AddHours(2)));
		AddinModule oModule = Start(oApp);
		outl._MailItem oMail = Send(oApp, "Hello");
		outl.MAPIFolder oOutbox = Folder(oApp, outl.OlDefaultFolders.olFolderOutbox);
		Answer(() => ClickSendNow(oModule, Select(oOutbox, oMail)), "No");
		Assert.Equal(oOutbox, oMail.Parent);
		Assert.Equal(dtNow.AddHours(2), oMail.DeferredDeliveryTime);
	}

	[Fact]
	public void SendNowFailureShowsErrorAndKeepsDeferral()
	{
		outl._Application oApp = Mailbox(Daily(dtNow.AddHours(2)));
		AddinModule oModule = Start(oApp);
		outl._MailItem oMail = Send(oApp, "Hello");
		// The empty To makes the stub's Send throw; its message contains "name". Answer presses
		// Yes on the confirmation and OK on the error dialog, and texts.Last() is the error text.
		oMail.To = "";
		List<string> texts = Answer(() => ClickSendNow(oModule, Select(Folder(oApp, outl.OlDefaultFolders.olFolderOutbox), oMail)), "Yes", "OK");
		Assert.Contains("name", texts.Last());
		Assert.False(oMail.Sent);
		Assert.Equal(dtNow.AddHours(2), oMail.DeferredDeliveryTime);
		Assert.True(HasMarker(oMail));
	}

	[Fact]
	public void ShutdownReleasesSchedule()
	{
		outl._Application oApp = Mailbox(Daily(dtNow.AddHours(2)));
		Start(oApp).OnBeginShutdown();
		// Two hours before the window, the mail is sent at once, so after shutdown the add-in no
		// longer defers mail.
		Assert.True(Send(oApp, "Hello").Sent);
	}

	[Fact]
	public void RegisterWritesOutlookAddinKeyAndUnregisterRemovesIt()
	{
		// The same key that Program checks before loading the add-in.
		const string sKey = @"Software\Microsoft\Office\Outlook\Addins\OffHours.AddinModule";
		AddinModule.AddinRegister(typeof(AddinModule));
		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sKey))
		{
			Assert.Equal("OffHours (DEMO)", key.GetValue("FriendlyName"));
			// LoadBehavior is read back as a boxed int 3.
			Assert.Equal(3, key.GetValue("LoadBehavior"));
		}
		AddinModule.AddinUnregister(typeof(AddinModule));
		// After unregistering, the key is gone, so OpenSubKey returns null.
		Assert.Null(Registry.CurrentUser.OpenSubKey(sKey));
	}
}
