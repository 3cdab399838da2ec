// Plays Outlook's part for the add-in: loads it where it is registered, starts it, and turns
// typed commands into what a user does in Outlook.
using System;
using System.Collections.Generic;
using System.Linq;
using AddinExpress.MSO;
using Microsoft.Win32;
using OffHours;
using outl = Microsoft.Office.Interop.Outlook;

static class Program
{
	/// <summary>
	/// Maps the folder word of list, menu and click to a default folder; an unknown word throws
	/// KeyNotFoundException, which the loop's catch reports.
	/// </summary>
	static Dictionary<string, outl.OlDefaultFolders> folders = new Dictionary<string, outl.OlDefaultFolders>
	{
		{ "outbox", outl.OlDefaultFolders.olFolderOutbox }, { "drafts", outl.OlDefaultFolders.olFolderDrafts }, { "sent", outl.OlDefaultFolders.olFolderSentMail }
	};

	static int Main()
	{
		outl._Application oApp = new outl._Application();
		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\OffHours.AddinModule"))
		{
			// 3.Equals(object) is true only for a boxed int 3, so a missing value, a string "3" or
			// any other number counts as not registered.
			if (key == null || !3.Equals(key.GetValue("LoadBehavior")))
			{
				Console.WriteLine("The add-in OffHours.AddinModule is not registered.");
				return 1;
			}
		}
		AddinModule oModule = new AddinModule();
		// OnConnection must come first: it hooks the app's ItemSend for each ADXOutlookAppEvents
		// in the module's container, and only then do the startup handlers run.
		oModule.OnConnection(oApp);
		oModule.OnStartupComplete();
		Console.WriteLine("Loaded " + oModule.AddinName + ". Commands: send TO SUBJECT, send! TO SUBJECT, list FOLDER, menu FOLDER N, click FOLDER N, quit.");
		string sLine;
		while ((sLine = Console.ReadLine()) != null && sLine.Trim() != "quit")
		{
			string[] words = sLine.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) { continue; }
			try
			{
				if (words[0] == "send" || words[0] == "send!")
				{
					outl._MailItem oMail = oApp.CreateMail();
					// A missing recipient throws IndexOutOfRangeException here, and the catch
					// reports it.
					oMail.To = words[1];
					oMail.Subject = words.Length > 2 ? words[2] : "";
					if (words[0] == "send!") { oMail.Importance = outl.OlImportance.olImportanceHigh; }
					oMail.Send();
					// Sent stays false when the add-in has put a future DeferredDeliveryTime on
					// the mail, in which case the stub's Send leaves it in the Outbox.
					Console.WriteLine(oMail.Sent ? "Sent." : "Waiting in the Outbox.");
					continue;
				}
				if (words[0] != "list" && words[0] != "menu" && words[0] != "click")
				{
					Console.WriteLine("Unknown command: " + words[0]);
					continue;
				}
				outl.MAPIFolder oFolder = oApp.GetNamespace("MAPI").GetDefaultFolder(folders[words[1]]);
				if (words[0] == "list")
				{
					for (int i = 1; i <= oFolder.Items.Count; i++)
					{
						outl._MailItem oMail = (outl._MailItem)oFolder.Items[i];
						// Year 4501 is the default that the stub's mail constructor gives
						// DeferredDeliveryTime.
						Console.WriteLine(i + "  " + oMail.Subject + "  " + (oMail.DeferredDeliveryTime.Year == 4501 ? "(no deferred delivery)" : "deferred until " + oMail.DeferredDeliveryTime));
					}
					continue;
				}
				// N is 1-based, like Items. The Explorer's CurrentFolder tells the add-in which
				// folder the selection comes from.
				outl.Selection oSel = new outl.Selection(new outl.Explorer { CurrentFolder = oFolder }, oFolder.Items[int.Parse(words[2])]);
				var controls = oModule.OnContextMenu("Outlook.Explorer.ContextMenuMailItem", ADXRibbons.olRibbonExplorer, oSel);
				if (words[0] == "menu") { controls.ForEach(c => Console.WriteLine(c is ADXRibbonMenuSeparator ? "-----" : c.Caption)); }
				else { oModule.OnAction(controls.Single(c => c.Caption == "Send now").Id, oSel); }
			}
			catch (Exception ex)
			{
				Console.WriteLine("Cannot do '" + sLine.Trim() + "': " + ex.Message);
			}
		}
		// Reached on quit and also at end of input, when ReadLine returns null.
		oModule.OnBeginShutdown();
		return 0;
	}
}
