// Stand-in for a command add-in of the maker, whose assemblies are not part of this project: the
// smallest command add-in that the sample database names (implementation "Show Command", the command
// of the collection type "Experiment"). Run from the command menu or as a form tool, it tells the user which command
// ran on which collection.
using System;
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A command that tells the user which command ran on which collection.
	/// </summary>
	public sealed class ShowCommand : IENCommand
	{
		private readonly AddinHost mHost;

		public ShowCommand(AddinHost host)
		{
			mHost = host;
		}

		public void GetIsEnabled(object sender, QuestionEventArgs e)
		{
		}

		public void GetIsVisible(object sender, QuestionEventArgs e)
		{
		}

		/// <summary>A click runs the command, on the form tool strip as in the command menu.</summary>
		public void GetStyle(object sender, ToolGetTypeEventArgs e)
		{
			e.ToolType = ToolType.ButtonOnly;
		}

		public void LoadMenus(object sender, ToolMenuLoadEventArgs e)
		{
		}

		public void MenuClicked(object sender, ToolMenuItemClickedEventArgs e)
		{
		}

		/// <summary>
		/// Tells which command ran on the collection selected in the view that ran it (the sender);
		/// a connection that runs without a user only writes it to its log.
		/// </summary>
		public void Clicked(object sender, ToolClickedEventArgs e)
		{
			ICollectionView view = sender as ICollectionView;
			ICollection collection = view == null ? null : view.SelectedCollection;
			string message = "The command \"" + mHost.Name + "\" ran on " + (collection == null ? "no collection" : collection.Description()) + ".";
			ENCConnection connection = (ENCConnection)mHost.Connection;
			if ((connection.LogModes & (LogModes.NonInteractive | LogModes.BATCH)) != 0)
				connection.WriteLogStream(message);
			else
				MessageBox.Show(message, mHost.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public IConnection Connection
		{
			get { return mHost.Connection; }
		}

		/// <summary>The command has no settings, so it is always saved.</summary>
		public bool Saved
		{
			get { return true; }
			set { }
		}

		public Key Key
		{
			get { return mHost.Key; }
		}

		public string Description(DescriptionUsages flags)
		{
			return mHost.Description(flags);
		}

		public string Description()
		{
			return mHost.Description();
		}

		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			return null;
		}

		public XmlElement AppendPath(XmlElement rootNode)
		{
			return AppendPath(rootNode, false);
		}

		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement hostNode = mHost.AppendPath(rootNode, isPersistent);
			return (XmlElement)hostNode.AppendChild(rootNode.OwnerDocument.CreateElement("tag"));
		}
	}
}
