using System;
using System.Xml;
using System.Windows.Forms;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// This handles the Core Tool idea, that it is possible to update the Core Tool
	/// needed to host other Tools with only changes to the XML
	/// </summary>
	public abstract class ENCTool : ENCAddinHost, ICommand
	{
		private ENCCommandListeners mCommandListeners;
		private XmlNodeList mCommandListenerNodeList;
		IAddinHostContainer mContainer;
		IAddinHosts tools;

		bool checkedAddinGuests = false;

		/// <summary>
		/// The XML position counts from 1 and the base takes a 0-based index, so position 3 becomes
		/// index 2.
		/// </summary>
		internal ENCTool(IConnection connection, XmlElement contents, IAddinHostContainer container, IAddinHosts tools, string progID)
			: base(connection, (IENKeyedObject)container, tools, container.Collection, new Key(contents.GetAttribute("key")),
			NonNull.NonNullString(contents.GetAttribute("name")),
			NonNull.NonNullNumber(contents.GetAttribute("position")) - 1, progID)
		{
			mContainer = container;
			this.tools = tools;

			// Only the first child that is not a command listener holds the tool's settings. Later
			// ones are ignored.
			foreach (XmlElement elm in contents.SelectNodes("*"))
				if (elm.LocalName != "commandListener")
				{
					InitializeTag(elm);
					break;
				}
			// Listener elements are kept here and turned into objects on the first read of
			// CommandListeners.
			mCommandListenerNodeList = contents.SelectNodes("commandListener");
		}

		public IAddinHosts Tools { get { return tools; } }
		public IAddinHosts CommandListeners
		{
			get
			{
				if (mCommandListeners == null)
				{
					if (mCommandListenerNodeList != null)
					{
						mCommandListeners = new ENCCommandListeners((ENCConnection)Connection, this, mCommandListenerNodeList);
						// Dropped once read, so the nodes are parsed only once. Without nodes, the
						// collection starts empty.
						mCommandListenerNodeList = null;
					}
					else
						mCommandListeners = new ENCCommandListeners((ENCConnection)Connection, this);
				}
				return mCommandListeners;
			}
		}

		#region Events that occur in Core Tool for other Tools

		/// <summary>
		/// If the Tool is Enabled at this moment
		/// </summary>
		/// <param name="sender"></param>
		/// <returns>True if the Tool is enabled, otherwise, False</returns>
		public bool Enabled(object sender)
		{
			try
			{
				QuestionEventArgs e = new QuestionEventArgs(true);

				// The tool's own command answers first. A "no" ends the question before add-ins
				// are loaded or listeners are asked.
				if (Tag != null && Tag is IENCommand)
				{
					((IENCommand)Tag).GetIsEnabled(sender, e);
					if (!e.Response) return false;
				}

				// Loads the add-ins of the tool and its listeners so their handlers are attached
				// before the event is raised.
				CheckAddinGuests();
				if (GettingIsEnabled != null)
					GettingIsEnabled(sender, e);
				return e.Response;
			}
			catch (Exception err)
			{
				// Any error leaves the tool disabled.
				ErrorReport.Write(err, "Error Getting Enabled", Connection);
				return false;
			}
		}

		/// <summary>
		/// If the Tool is or should be Visible at this  moment in time
		/// </summary>
		/// <param name="sender"></param>
		/// <returns>True if the Tool is Visible, otherwise, False</returns>
		public bool Visible(object sender)
		{
			try
			{
				QuestionEventArgs e = new QuestionEventArgs(true);

				if (Tag != null && Tag is IENCommand)
				{
					((IENCommand)Tag).GetIsVisible(sender, e);
					if (!e.Response) return false;
				}

				CheckAddinGuests();
				if (GettingIsVisible != null)
					GettingIsVisible(sender, e);
				return e.Response;
			}
			catch (Exception err)
			{
				// Unlike Enabled, an error leaves the tool visible.
				ErrorReport.Write(err, "Error Getting Visible", Connection);
				return true;
			}
		}

		public event EventHandler<QuestionEventArgs> GettingIsVisible;
		public event EventHandler<QuestionEventArgs> GettingIsEnabled;

		/// <summary>
		/// Occurs before the Tool handles a click, allowing listeners to cancel it or supply a tag
		/// </summary>
		public event EventHandler<ToolClickingEventArgs> Clicking;
		/// <summary>
		/// Determines the style of the Tool
		/// </summary>
		/// <param name="sender">Tag of the Toolbar Item or Form if a MenuItem</param>
		/// <returns>type of Tool this is</returns>
		public ToolType OnGettingStyle(object sender)
		{
			// The tool's command sets the style first. Listeners run after it and can replace that
			// style.
			ToolGetTypeEventArgs e = new ToolGetTypeEventArgs();
			if (Tag != null && Tag is IENCommand)
				((IENCommand)Tag).GetStyle(sender, e);
			// pop up the event listener
			if (GettingType != null)
				GettingType(sender, e);

			return e.ToolType;
		}
		/// <summary>
		/// Occurs when the style of the Tool is requested
		/// </summary>
		public event EventHandler<ToolGetTypeEventArgs> GettingType;
		public void OnMenuLoad(object sender, IMenuContainer menuContainer)
		{
			ToolMenuLoadEventArgs e = new ToolMenuLoadEventArgs(menuContainer);
			if (Tag != null && Tag is IENCommand)
				((IENCommand)Tag).LoadMenus(sender, e);
			// send event to listeners
			if (MenuLoad != null)
				MenuLoad(sender, e);
		}
		public event EventHandler<ToolMenuLoadEventArgs> MenuLoad;

		/// <summary>
		/// When the Tool is clicked, called when a Toolbar Item or Menu Item is clicked
		/// </summary>
		/// <param name="sender">Tag of the Toolbar Item or Form if a MenuItem</param>
		public void OnClick(object sender)
		{
			// Clicking listeners run before the tool's command. Cancelling throws, so nothing
			// after it runs. A tag they supply is handed on to the Clicked handlers.
			ToolClickingEventArgs et = new ToolClickingEventArgs();
			if (Clicking != null)
				Clicking(sender, et);
			// indicate to DocumentContainer to cancel all processes
			if (et.Cancel)
				throw new OperationCanceledException();

			object newTag = et.Tag;

			ToolClickedEventArgs e = new ToolClickedEventArgs(newTag);
			if (Tag != null && Tag is IENCommand)
				((IENCommand)Tag).Clicked(sender, e);
			// send event to listeners
			if (Clicked != null)
				Clicked(sender, e);
		}
		/// <summary>
		/// When the Tool is clicked, called when a Toolbar Item or Menu Item is clicked
		/// </summary>
		public event EventHandler<ToolClickedEventArgs> Clicked;

		/// <summary>
		/// When a Tool Menu is clicked
		/// </summary>
		/// <param name="sender">object whih is the sender (the parent form)</param>
		/// <param name="name">the (unique) name of the menu Item</param>
		/// <param name="isEnabled">indicates if the menu item was enabled</param>
		/// <param name="isChecked">indicates if the menu item was checked</param>
		/// <param name="tag">the object contained in the Tag property of the menu item</param>
		public void OnMenuClick(object sender, string name, bool isEnabled, bool isChecked, object tag)
		{
			ToolMenuItemClickingEventArgs et = new ToolMenuItemClickingEventArgs(name, isEnabled, isChecked, tag);
			if (MenuItemClicking != null)
				MenuItemClicking(sender, et);
			// indicate to DocumentContainer to cancel all processes
			if (et.Cancel)
				throw new OperationCanceledException();

			object newTag = et.Tag;

			// Both the menu item's own tag and the tag supplied while clicking are passed on.
			ToolMenuItemClickedEventArgs e = new ToolMenuItemClickedEventArgs(name, isEnabled, isChecked, tag, newTag);
			if (Tag != null && Tag is IENCommand)
				((IENCommand)Tag).MenuClicked(sender, e);
			// send event to listeners
			if (MenuItemClicked != null)
				MenuItemClicked(sender, e);
		}
		/// <summary>
		/// Occurs before a Tool Menu click is handled
		/// </summary>
		public event EventHandler<ToolMenuItemClickingEventArgs> MenuItemClicking;
		/// <summary>
		/// When a Tool Menu is clicked
		/// </summary>
		public event EventHandler<ToolMenuItemClickedEventArgs> MenuItemClicked;
		/// <summary>
		/// Occurs when this Tool is removed from its containing collection
		/// </summary>
		public event EventHandler ToolRemoved;
		internal void OnToolRemoved(EventArgs e)
		{
			if (ToolRemoved != null)
				ToolRemoved(this, e);
		}
		#endregion

		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			// Command listeners are written only at these depths; at any other depth, only the
			// tool's own data is written. Reading CommandListeners here builds the listeners if
			// they are not yet built.
			XmlElement thisNode = base.AppendData(rootNode, depth);
			switch (depth)
			{
				case "export":
				case "initialize":
				case "create":
				case "startup":
					foreach (IAddinHost host in CommandListeners)
						host.AppendData(thisNode, depth);
					break;
			}
			return thisNode;
		}

		public override IENObject Resolve(string toType, System.Xml.XmlNode whoseNode)
		{
			switch (toType)
			{
				case "commandListener":
					return ((ENCCommandListeners)CommandListeners).Resolve(toType, whoseNode);

				default:
					return base.Resolve(toType, whoseNode);
			}
		}

		/// <summary>
		/// Checks the Tool, if needed, to see that it has been initialized.
		/// Also, Checks the Tool and all listeners to see if they have determined their behavior.
		/// </summary>
		private void CheckAddinGuests()
		{
			if (!checkedAddinGuests)
			{
				// Loads the tool's own add-in before those of its listeners.
				CheckTag();
				// makes sure our option files are loaded
				foreach (IAddinHost host in CommandListeners)
					((AddinHost)host).CheckTag();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The base is disposed first. The field is then cleared, so a later read of
			// CommandListeners builds a new collection.
			base.Dispose(disposing);
			if (mCommandListeners != null)
			{
				mCommandListeners.Dispose();
				mCommandListeners = null;
			}
		}
	}

	#region Infrastructure EventArgs declarations

	/// <summary>
	/// Carries the node list it was given; the list is not copied.
	/// </summary>
	public class XmlNodeListEventArgs : EventArgs
	{
		// variables

		private XmlNodeList nodes;

		// constructor

		internal XmlNodeListEventArgs(XmlNodeList nodes)
		{
			this.nodes = nodes;
		}

		// properties

		/// <summary>
		/// Gets the list of nodes.
		/// </summary>
		public XmlNodeList Nodes
		{
			get
			{
				return this.nodes;
			}
		}
	}
	#endregion
}
