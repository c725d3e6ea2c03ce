/*
 * Represents a command listener add-in host built from an XML element, and exposes it both to the
 * management UI and to root-object saving. The constructor reads the key, name, position and
 * storage implementation id from attributes, and passes the first child element, if there is one,
 * as saved settings. The IManagedObject members supply the editing control and descriptions, and
 * route delete and move through the owning host list. The IENRootObject members save through
 * XmlCommand only when the object is unsaved, and mark it saved once results arrive.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	internal class ENCCommandListener :
		ENCAddinHost,
		LanveTec.Controls.IManagedObject, IENRootObject
	{
		/// <summary>
		/// The position attribute is one-based in the XML and becomes a zero-based index by
		/// subtracting one, so position="3" gives index 2.
		/// </summary>
		internal ENCCommandListener(IAddinHostContainer container, ENCAddinHosts hosts, ICollection collection, XmlElement contents) :
			base(hosts.Connection, container, hosts, collection, new Key(contents.GetAttribute("key")),
			NonNull.NonNullString(contents.GetAttribute("name")), NonNull.NonNullNumber(contents.GetAttribute("position")) -1,
			NonNull.NonNullString(contents.GetAttribute("storageProgID")))
		{
			// Initialize saved settings data:
			if (contents.SelectNodes("*").Count > 0)
			{
				// Only the first child element is taken as the tag settings; any further children
				// are ignored.
				InitializeTag((XmlElement)contents.SelectSingleNode("*"));
			}
		}

		protected override string ImplementationAttributeName
		{
			get { return "storageProgID"; }
		}

		protected override string DescriptionNoun
		{
			get { return "command listener"; }
		}

		protected override string NodeName
		{
			get { return "commandListener"; }
		}

		protected override string TitleNoun
		{
			get { return "Command Listener"; }
		}

		#region IManagedObject Members

		System.Windows.Forms.UserControl LanveTec.Controls.IManagedObject.CreateControl()
		{
			AddinCtl ctl = new AddinCtl();
			ctl.Initialize(this);
			return ctl;
		}

		string LanveTec.Controls.IManagedObject.TitleDescription
		{
			get { return Description((DescriptionUsages.CaseModify | DescriptionUsages.Unqualified)); }
		}

		string LanveTec.Controls.IManagedObject.Description
		{
			get { return Description(DescriptionUsages.Unqualified); }
		}

		bool LanveTec.Controls.IManagedObject.IsDeleteVisible
		{
			get { return true; }
		}

		bool LanveTec.Controls.IManagedObject.IsRenameVisible
		{
			get { return true; }
		}

		bool LanveTec.Controls.IManagedObject.IsPropertiesVisible
		{
			get { return true; }
		}

		void LanveTec.Controls.IManagedObject.Delete()
		{
			// The object is disposed before it leaves the host list, and the cast expects Hosts to
			// be an ENCAddinHosts.
			Dispose();
			((ENCAddinHosts)Hosts).Remove(this);
		}

		void LanveTec.Controls.IManagedObject.Move(int delta)
		{
			((ENCAddinHosts)Hosts).Move(this, delta);
		}
		#endregion

		#region IENRootObject Members

		void IENRootObject.UpdateName(string newName)
		{
			// The old name is kept so that a failed save leaves the in-memory name as it was
			// before the rename.
			string oldName = Name;
			Name = newName;
			try
			{
				((IENRootObject)this).Save();
			}
			catch (Exception e)
			{
				Name = oldName;
				throw e;
			}
		}

		void IENRootObject.Save()
		{
			if (!Saved)
				XmlCommand.Save(this);
		}

		bool IENRootObject.Saved
		{
			get { return base.Saved; }
		}

		void IENRootObject.OnSaved(XmlElement resultParent)
		{
			base.Saved = true;
		}

		#endregion
	}
}
