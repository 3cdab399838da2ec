// Stand-in for Outlook's object model (namespace Microsoft.Office.Interop.Outlook): a plain
// in-memory mailbox with only the members that the add-in and the example host call. It is not
// Outlook: nothing is stored or delivered, a sent mail just moves to Sent Items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlDefaultFolders { olFolderOutbox = 4, olFolderSentMail = 5, olFolderCalendar = 9, olFolderDrafts = 16 }
	public enum OlImportance { olImportanceNormal = 1, olImportanceHigh = 2 }
	public enum OlRecurrenceType { olRecursWeekly = 1 }
	[Flags]
	public enum OlDaysOfWeek { olSunday = 1, olMonday = 2, olTuesday = 4, olWednesday = 8, olThursday = 16, olFriday = 32, olSaturday = 64 }

	public delegate void ItemSendEventHandler(object Item, ref bool Cancel);

	public class _Application
	{
		NameSpace oNameSpace = new NameSpace();
		public string Version { get { return "16.0.0.0"; } }
		public event ItemSendEventHandler ItemSend;

		public NameSpace GetNamespace(string Type)
		{
			return oNameSpace;
		}

		/// <summary>
		/// Composes a new, unsaved mail; it belongs to Drafts until it is saved, sent or moved.
		/// </summary>
		public _MailItem CreateMail()
		{
			return new _MailItem { App = this, Parent = oNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDrafts) };
		}

		internal void RaiseItemSend(object Item, ref bool Cancel)
		{
			if (ItemSend != null) { ItemSend(Item, ref Cancel); }
		}
	}

	public class NameSpace
	{
		Dictionary<OlDefaultFolders, MAPIFolder> oFolders = new Dictionary<OlDefaultFolders, MAPIFolder>();

		public NameSpace()
		{
			oFolders[OlDefaultFolders.olFolderOutbox] = new MAPIFolder("Outbox", @"\\Mailbox");
			oFolders[OlDefaultFolders.olFolderSentMail] = new MAPIFolder("Sent Items", @"\\Mailbox");
			oFolders[OlDefaultFolders.olFolderCalendar] = new MAPIFolder("Calendar", @"\\Mailbox");
			oFolders[OlDefaultFolders.olFolderDrafts] = new MAPIFolder("Drafts", @"\\Mailbox");
		}

		public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
		{
			return oFolders[FolderType];
		}
	}

	public class MAPIFolder
	{
		internal List<object> oList = new List<object>();
		public string Name { get; private set; }
		public string EntryID { get; private set; }
		public string FolderPath { get; private set; }
		public string Description { get; set; }
		public Folders Folders { get; private set; }
		public Items Items { get { return new Items(this, () => oList); } }

		internal MAPIFolder(string sName, string sParentPath)
		{
			Name = sName;
			FolderPath = sParentPath + @"\" + sName;
			EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
			Folders = new Folders(this);
		}
	}

	public class Folders : IEnumerable
	{
		MAPIFolder oParent;
		List<MAPIFolder> oList = new List<MAPIFolder>();

		internal Folders(MAPIFolder oFolder)
		{
			oParent = oFolder;
		}

		public MAPIFolder Add(string Name, object Type)
		{
			MAPIFolder oFolder = new MAPIFolder(Name, oParent.FolderPath);
			oList.Add(oFolder);
			return oFolder;
		}

		public IEnumerator GetEnumerator()
		{
			return oList.GetEnumerator();
		}
	}

	/// <summary>
	/// A live view over a folder's items: each read sees the folder as it is now, expanded into
	/// occurrences when IncludeRecurrences is set, then sorted. Restrict keeps the matches of that
	/// moment.
	/// </summary>
	public class Items
	{
		MAPIFolder oFolder;
		Func<IEnumerable<object>> fSource;
		bool bSortByStart;
		public bool IncludeRecurrences { get; set; }

		internal Items(MAPIFolder oF, Func<IEnumerable<object>> fItems)
		{
			oFolder = oF;
			fSource = fItems;
		}

		List<object> View()
		{
			IEnumerable<object> items = fSource();
			if (IncludeRecurrences) { items = items.SelectMany(o => o is AppointmentItem ? ((AppointmentItem)o).Occurrences() : new[] { o }); }
			if (bSortByStart) { items = items.OrderBy(o => ((AppointmentItem)o).Start); }
			return items.ToList();
		}

		public int Count { get { return View().Count; } }
		public object this[int Index] { get { return View()[Index - 1]; } }

		public object Add(object Type)
		{
			return new AppointmentItem { Folder = oFolder };
		}

		public void Sort(string Property)
		{
			bSortByStart = Property == "[Start]";
		}

		/// <summary>
		/// Returns the items that meet every clause [Property] op 'value' of the filter now, on
		/// Subject (without regard to case) and Start (a date in the current culture).
		/// </summary>
		public Items Restrict(string Filter)
		{
			MatchCollection clauses = Regex.Matches(Filter, @"\[(\w+)\]\s*(<>|<=|>=|=|<|>)\s*'([^']*)'");
			List<object> matches = View().Where(o =>
			{
				AppointmentItem a = o as AppointmentItem;
				return a != null && clauses.Cast<Match>().All(m =>
				{
					string op = m.Groups[2].Value;
					int c = m.Groups[1].Value == "Start" ? a.Start.CompareTo(DateTime.Parse(m.Groups[3].Value)) : string.Compare(a.Subject, m.Groups[3].Value, true);
					return op == "=" ? c == 0 : op == "<>" ? c != 0 : op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : c >= 0;
				});
			}).ToList();
			return new Items(oFolder, () => matches);
		}
	}

	public class AppointmentItem
	{
		internal MAPIFolder Folder;
		RecurrencePattern oPattern;
		public string Subject { get; set; }
		public string Body { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public bool ReminderSet { get; set; }

		public RecurrencePattern GetRecurrencePattern()
		{
			if (oPattern == null) { oPattern = new RecurrencePattern(); }
			return oPattern;
		}

		public void Save()
		{
			if (!Folder.oList.Contains(this)) { Folder.oList.Add(this); }
		}

		/// <summary>
		/// The occurrences of a weekly series from its PatternStartDate to a year from today, or
		/// the item itself when it does not recur.
		/// </summary>
		internal IEnumerable<object> Occurrences()
		{
			if (oPattern == null)
			{
				yield return this;
				yield break;
			}
			TimeSpan tsLength = oPattern.EndTime.TimeOfDay - oPattern.StartTime.TimeOfDay;
			if (tsLength < TimeSpan.Zero) { tsLength += TimeSpan.FromDays(1); }
			for (DateTime d = oPattern.PatternStartDate.Date; d <= DateTime.Today.AddYears(1); d = d.AddDays(1))
			{
				if (((int)oPattern.DayOfWeekMask & (1 << (int)d.DayOfWeek)) != 0 && (d - oPattern.PatternStartDate.Date).Days / 7 % oPattern.Interval == 0)
				{
					DateTime dtStart = d + oPattern.StartTime.TimeOfDay;
					yield return new AppointmentItem { Folder = Folder, Subject = Subject, Body = Body, Start = dtStart, End = dtStart + tsLength };
				}
			}
		}
	}

	public class RecurrencePattern
	{
		public OlRecurrenceType RecurrenceType { get; set; }
		public OlDaysOfWeek DayOfWeekMask { get; set; }
		public int Interval { get; set; }
		public DateTime PatternStartDate { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
	}

	public class PropertyAccessor
	{
		Dictionary<string, object> oValues = new Dictionary<string, object>();

		public object GetProperty(string SchemaName)
		{
			return oValues[SchemaName];
		}

		public void SetProperty(string SchemaName, object Value)
		{
			oValues[SchemaName] = Value;
		}

		public void DeleteProperty(string SchemaName)
		{
			if (!oValues.Remove(SchemaName)) { throw new KeyNotFoundException(SchemaName); }
		}
	}

	public class _MailItem
	{
		internal _Application App;
		public string To { get; set; }
		public string Subject { get; set; }
		public OlImportance Importance { get; set; }
		public DateTime DeferredDeliveryTime { get; set; }
		public bool Submitted { get; private set; }
		public bool Sent { get; private set; }
		public object Parent { get; internal set; }
		public PropertyAccessor PropertyAccessor { get; private set; }

		internal _MailItem()
		{
			Importance = OlImportance.olImportanceNormal;
			DeferredDeliveryTime = new DateTime(4501, 1, 1);
			PropertyAccessor = new PropertyAccessor();
		}

		public void Save()
		{
			List<object> oList = ((MAPIFolder)Parent).oList;
			if (!oList.Contains(this)) { oList.Add(this); }
		}

		public object Move(MAPIFolder DestFldr)
		{
			((MAPIFolder)Parent).oList.Remove(this);
			Parent = DestFldr;
			Save();
			return this;
		}

		/// <summary>
		/// Raises ItemSend; unless a handler cancels, the mail is submitted and waits in the Outbox
		/// while its deferred delivery time lies ahead, else it is sent to Sent Items.
		/// </summary>
		public void Send()
		{
			if (string.IsNullOrEmpty(To)) { throw new InvalidOperationException("There must be at least one name or contact group in the To, Cc, or Bcc box."); }
			bool bCancel = false;
			App.RaiseItemSend(this, ref bCancel);
			if (bCancel) { return; }
			Submitted = true;
			Sent = DeferredDeliveryTime.Year == 4501 || DeferredDeliveryTime <= DateTime.Now;
			Move(App.GetNamespace("MAPI").GetDefaultFolder(Sent ? OlDefaultFolders.olFolderSentMail : OlDefaultFolders.olFolderOutbox));
		}
	}

	public class Explorer
	{
		public MAPIFolder CurrentFolder { get; set; }
	}

	public class Selection
	{
		List<object> oItems;
		public object Parent { get; private set; }
		public int Count { get { return oItems.Count; } }
		public object this[int Index] { get { return oItems[Index - 1]; } }

		public Selection(Explorer oExplorer, params object[] items)
		{
			Parent = oExplorer;
			oItems = new List<object>(items);
		}
	}
}
