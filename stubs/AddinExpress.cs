// Stand-in for the Add-in Express framework (namespace AddinExpress.MSO): a small working
// replacement with only the members that the add-in uses, plus the entry points that the host
// (Outlook, or the example host) calls: OnConnection, OnStartupComplete, OnBeginShutdown,
// OnContextMenu and OnAction.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using outl = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
	public enum ADXOfficeHostApp { ohaOutlook = 0x20 }
	[Flags]
	public enum ADXRibbons { olRibbonExplorer = 0x40000 }
	public enum ADXCTPDockPosition { msoCTPDockPositionBottom = 3 }
	public enum ADXRibbonControlPropertyType { rcpVisible = 1 }

	public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
	public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);
	public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
	public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

	public interface IRibbonControl
	{
		string Id { get; }
		object Context { get; }
	}

	class RibbonControl : IRibbonControl
	{
		public string Id { get; set; }
		public object Context { get; set; }
	}

	public class ADXOlItemSendEventArgs : EventArgs
	{
		public object Item;
		public bool Cancel;
	}

	public class ADXRibbonPropertyChangingEventArgs : EventArgs
	{
		public ADXRibbonControlPropertyType PropertyType;
		public object Context;
	}

	public class ADXAddinModule : Component
	{
		public static ADXAddinModule CurrentInstance { get; private set; }
		public object HostApplication { get; private set; }
		public string AddinName { get; set; }
		public string Description { get; set; }
		public ADXOfficeHostApp SupportedApps { get; set; }
		public List<ADXTaskPane> TaskPanes = new List<ADXTaskPane>();
		public event ADXEvents_EventHandler AddinStartupComplete;
		public event ADXEvents_EventHandler AddinBeginShutdown;

		public ADXAddinModule()
		{
			CurrentInstance = this;
		}

		public virtual IContainer GetContainer()
		{
			return Container;
		}

		public virtual void UninstallControls()
		{
			// Nothing is installed in Office's command bars by this stand-in.
		}

		static string KeyName(Type t)
		{
			return @"Software\Microsoft\Office\Outlook\Addins\" + Marshal.GenerateProgIdForType(t);
		}

		/// <summary>
		/// This stub only writes the per-user Outlook Addins key from a new instance's AddinName
		/// and Description, with LoadBehavior 3. It registers no COM class, which the real
		/// framework does for Office to load the add-in.
		/// </summary>
		public static void ADXRegister(Type t)
		{
			ADXAddinModule oModule = (ADXAddinModule)Activator.CreateInstance(t);
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName(t)))
			{
				key.SetValue("FriendlyName", oModule.AddinName);
				key.SetValue("Description", oModule.Description);
				key.SetValue("LoadBehavior", 3);
			}
		}

		public static void ADXUnregister(Type t)
		{
			((ADXAddinModule)Activator.CreateInstance(t)).UninstallControls();
			Registry.CurrentUser.DeleteSubKeyTree(KeyName(t), false);
		}

		/// <summary>
		/// Office's IDTExtensibility2.OnConnection also passes the connect mode, the add-in
		/// instance and a custom array; this stub takes only the application.
		/// </summary>
		public void OnConnection(object application)
		{
			HostApplication = application;
			foreach (IComponent c in GetContainer().Components)
			{
				ADXOutlookAppEvents oEvents = c as ADXOutlookAppEvents;
				if (oEvents != null) { ((outl._Application)application).ItemSend += oEvents.RaiseItemSend; }
			}
		}

		public void OnStartupComplete()
		{
			if (AddinStartupComplete != null) { AddinStartupComplete(this, EventArgs.Empty); }
		}

		public void OnBeginShutdown()
		{
			if (AddinBeginShutdown != null) { AddinBeginShutdown(this, EventArgs.Empty); }
		}

		/// <summary>
		/// Office shows the context menu sName in the given ribbon for the context object. Returns
		/// the controls that are visible after their PropertyChanging handlers ran.
		/// </summary>
		public List<ADXRibbonControl> OnContextMenu(string sName, ADXRibbons ribbon, object context)
		{
			List<ADXRibbonControl> visible = new List<ADXRibbonControl>();
			foreach (IComponent c in GetContainer().Components)
			{
				ADXRibbonContextMenu oMenu = c as ADXRibbonContextMenu;
				if (oMenu == null || !oMenu.ContextMenuNames.Contains(sName) || (oMenu.Ribbons & ribbon) == 0) { continue; }
				foreach (ADXRibbonControl oControl in oMenu.Controls)
				{
					oControl.RaisePropertyChanging(ADXRibbonControlPropertyType.rcpVisible, context);
					if (oControl.Visible) { visible.Add(oControl); }
				}
			}
			return visible;
		}

		/// <summary>
		/// Office reports a click on the control sId for the context object.
		/// </summary>
		public void OnAction(string sId, object context)
		{
			foreach (IComponent c in GetContainer().Components)
			{
				ADXRibbonButton oButton = c as ADXRibbonButton;
				if (oButton != null && oButton.Id == sId) { oButton.RaiseClick(context); }
			}
		}
	}

	public class ADXOutlookAppEvents : Component
	{
		public event ADXOlItemSend_EventHandler ItemSend;

		public ADXOutlookAppEvents(IContainer container)
		{
			container.Add(this);
		}

		internal void RaiseItemSend(object Item, ref bool Cancel)
		{
			ADXOlItemSendEventArgs e = new ADXOlItemSendEventArgs { Item = Item, Cancel = Cancel };
			if (ItemSend != null) { ItemSend(this, e); }
			Cancel = e.Cancel;
		}
	}

	public class ADXRibbonControl : Component
	{
		public string Caption { get; set; }
		public string Id { get; set; }
		public string InsertBeforeId { get; set; }
		public ADXRibbons Ribbons { get; set; }
		public bool Visible { get; set; }
		public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

		public ADXRibbonControl(IContainer container)
		{
			Visible = true;
			container.Add(this);
		}

		internal void RaisePropertyChanging(ADXRibbonControlPropertyType type, object context)
		{
			if (PropertyChanging != null) { PropertyChanging(this, new ADXRibbonPropertyChangingEventArgs { PropertyType = type, Context = context }); }
		}
	}

	public class ADXRibbonButton : ADXRibbonControl
	{
		public string ImageMso { get; set; }
		public System.Drawing.Color ImageTransparentColor { get; set; }
		public event ADXRibbonOnAction_EventHandler OnClick;

		public ADXRibbonButton(IContainer container) : base(container) { }

		internal void RaiseClick(object context)
		{
			if (OnClick != null) { OnClick(this, new RibbonControl { Id = Id, Context = context }, false); }
		}
	}

	public class ADXRibbonMenuSeparator : ADXRibbonControl
	{
		public ADXRibbonMenuSeparator(IContainer container) : base(container) { }
	}

	public class ADXRibbonContextMenu : Component
	{
		public List<string> ContextMenuNames = new List<string>();
		public List<ADXRibbonControl> Controls = new List<ADXRibbonControl>();
		public ADXRibbons Ribbons { get; set; }

		public ADXRibbonContextMenu(IContainer container)
		{
			container.Add(this);
		}
	}

	public class ADXTaskPane : Component
	{
		public string ControlProgID { get; set; }
		public ADXCTPDockPosition DockPosition { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }
		public ADXOfficeHostApp SupportedApps { get; set; }
		public string Title { get; set; }

		public ADXTaskPane(IContainer container)
		{
			container.Add(this);
		}
	}
}
