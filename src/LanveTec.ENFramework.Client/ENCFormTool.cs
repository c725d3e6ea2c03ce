/*
 * A tool shown on a form, built from an XML element; the caller supplies the name of the attribute
 * that holds the implementation. The enabled and disabled icons are kept as base64 strings read
 * from attributes and written back by AppendData. For the management UI, Delete disposes the tool
 * and removes it from its ENCFormTools, Move delegates to that collection, and the only child list
 * is the command listeners.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using LanveTec.ENFramework;
using System.Collections.Generic;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A tool shown on a form.
	/// </summary>
	/// <category>Tool</category>
	public sealed class ENCFormTool : ENCTool, IFormTool, LanveTec.Controls.IManagedObject, LanveTec.Controls.IManagedContainer
	{
		#region ENFramework.Client.ENCUnknowable Members

		protected override string NodeName
		{
			get { return "formTool"; }
		}

		#endregion

		#region ENCFramework.ENCTool Members

		protected override string DescriptionNoun
		{
			get { return "form tool"; }
		}

		protected override string TitleNoun
		{
			get { return "Form Tool"; }
		}

		#endregion

		private string mEnabledIcon;
		private string mDisabledIcon;
		private string implementationAttributeName;

		internal ENCFormTool(IConnection connection,
			IAddinHostContainer container,
			string implementationAttributeName,
			IAddinHosts tools,
			XmlElement contents) :
			base(connection, contents, container, tools,
			NonNull.NonNullString(contents.GetAttribute(implementationAttributeName)))
		{
			if (implementationAttributeName == null)
			{
				throw new ArgumentNullException("implementationAttributeName");
			}
			// GetAttribute gives an empty string when the attribute is absent, and AppendData
			// writes both icons back unchanged.
			this.mEnabledIcon = NonNull.NonNullString(contents.GetAttribute("enabledIcon"));
			this.mDisabledIcon = NonNull.NonNullString(contents.GetAttribute("disabledIcon"));
			this.implementationAttributeName = implementationAttributeName;
		}

		protected override string ImplementationAttributeName
		{
			get
			{
				return this.implementationAttributeName;
			}
		}

		/// <summary>
		/// Decodes only the enabled icon; an empty string gives null, and invalid base64 or image
		/// data also gives null instead of throwing.
		/// </summary>
		internal Image Image
		{
			get
			{
				if (this.mEnabledIcon == null || this.mEnabledIcon.Length == 0)
					return null;
				try
				{
					MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(this.mEnabledIcon));
					Image image = Image.FromStream(memoryStream);
					return image;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public string EnabledIcon
		{
			get { return this.mEnabledIcon; }
			set
			{
				// The tool is marked unsaved only when the value actually changes, so assigning
				// the same icon leaves Saved as it was.
				if (this.mEnabledIcon != value)
				{
					this.mEnabledIcon = value;
					this.Saved = false;
				}
			}
		}

		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement fi = base.AppendData(rootNode, depth);
			fi.SetAttribute("enabledIcon", this.EnabledIcon);
			fi.SetAttribute("disabledIcon", this.mDisabledIcon);
			return fi;
		}

		#region IManagedObject Members

		System.Windows.Forms.UserControl LanveTec.Controls.IManagedObject.CreateControl()
		{
			FormToolCtl ctl = new FormToolCtl();
			ctl.Initialize(this);
			return ctl;
		}

		string LanveTec.Controls.IManagedObject.TitleDescription
		{
			get { return ((IENObject)this).Description(DescriptionUsages.Title); }
		}

		string LanveTec.Controls.IManagedObject.Description
		{
			get { return ((IENObject)this).Description(DescriptionUsages.Context); }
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
			// Disposes first, then removes the tool from its hosts collection, which is expected
			// to be an ENCFormTools.
			this.Dispose();
			((ENCFormTools)this.Hosts).Remove(this);
		}

		void LanveTec.Controls.IManagedObject.Move(int delta)
		{
			((ENCFormTools)this.Hosts).Move(this, delta);
		}

		#endregion

		#region IManagedContainer Members

		IEnumerable<LanveTec.Controls.IManagedCollection> LanveTec.Controls.IManagedContainer.GetManagedLists()
		{
			List<IManagedCollection> result = new List<IManagedCollection>();
			result.Add((IManagedCollection)this.CommandListeners);
			return result;
		}

		#endregion
	}
}
