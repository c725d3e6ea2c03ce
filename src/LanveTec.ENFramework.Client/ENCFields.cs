/*
 * Holds the fields of one section configuration as an IField collection built from XML "field"
 * elements, and lets the management UI add new ones. The constructor loads any supplied node list,
 * and CreateENObject turns each element into an ENCField. NewFieldTask runs the add flow: a dialog
 * collects the name and type, GetAddFieldCommand builds the transaction, the connection runs it,
 * and the returned field is inserted at its own index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using LanveTec.Controls;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	internal sealed class ENCFields : ENCObjectCollection<IField>, IFields, LanveTec.Controls.IManagedCollection
	{
		/// <summary>
		/// Section these fields belong to; every ENCField created here receives it, and it is used
		/// in error messages and add commands.
		/// </summary>
		private ISectionConfiguration mSectionType;

		internal ENCFields (ENCConnection connection, ISectionConfiguration sectionType, XmlNodeList newData) 
			: base(connection, "field", sectionType)
		{
			mSectionType = sectionType;
			if (newData != null)
			{
				this.LoadXmlNodeList(newData);
			}
 		}

		#region IFields Members

		protected override IField CreateENObject(XmlElement contents)
		{
			return new ENCField((ENCConnection)this.Connection, this.mSectionType, contents);
		}

		public IField this[XmlElement index]
		{
			get
			{
				if (index == null)
				{
					throw new ArgumentNullException("index");
				}
				else
				{
					// The name attribute takes precedence when both name and key are present. A
					// lookup that finds nothing throws instead of returning null.
					if (index.HasAttribute("name"))
					{
						IField result = this[index.GetAttribute("name")];
						if (result == null)
						{
							throw new FrameworkException("the field name \"" + index.GetAttribute("name") + "\" is not recognized in the " + this.mSectionType.Description());
						}
						else
						{
							return  result;
						}
					}
					else if (index.HasAttribute("key"))
					{
						IField result = this[new Key(index.GetAttribute("key"))];
						if (result == null)
						{
							throw new FrameworkException("the field key \"" + index.GetAttribute("key") + "\" is not recognized in the " + this.mSectionType.Description());
						}
						else
						{
							return  result;
						}
					}
					else
					{
						throw new FrameworkException("no field name or key has been specified");
					}
				}
			}
		}

		/// <summary>
		/// The first command in the transaction creates a configuration version labelled with the
		/// field name, and the second creates the field at the end of the section. NewFieldTask
		/// relies on this order when it reads the second result node.
		/// </summary>
		private XmlDocument GetAddFieldCommand (string name, ENCFieldType fieldType, int position)
		{
			XmlDocument transaction = new XmlDocument();
			((ENCCollection)((IAddinHostContainer)this.mSectionType).Collection).AppendCreateVersionCommand (transaction, "Add Field \"" + name + "\"", false);
			XmlElement command = XmlCommand.CreateCreateCommand (transaction, "field", "end", mSectionType);
			XmlElement data = (XmlElement)command.AppendChild(transaction.CreateElement("data"));
			data.SetAttribute("name", name);
			XmlElement fTypeNode = (XmlElement)data.AppendChild(transaction.CreateElement("fieldType"));
			fTypeNode.SetAttribute("key", fieldType.Key.ToString());
			// A position of 0 or less leaves out the attribute, and NewFieldTask always passes 0.
			if(position > 0)
				data.SetAttribute("position", position.ToString());
			return transaction;
		}

		#endregion

		#region IManagedCollection Members

		IManagedObject IManagedCollection.Add()
		{
			return NewFieldTask();
		}

		internal ENCField NewFieldTask ()
		{
			frmAddField addFieldDialog = new frmAddField();
			((ENCConnection)this.Connection).InitializeFormControlIcon(addFieldDialog);
			addFieldDialog.SectionConfiguration = this.mSectionType;
			// The wait cursor is off while the modal dialog is open. The earlier setting is
			// restored on both paths: in finally after the dialog is accepted, and in else after
			// it is cancelled.
			bool currentUseWaitCursor = System.Windows.Forms.Application.UseWaitCursor;
			System.Windows.Forms.Application.UseWaitCursor = false;
			if(addFieldDialog.ShowDialog () == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					System.Windows.Forms.Application.UseWaitCursor = true;

					XmlElement result = ((ENCConnection)this.Connection).DoCommands (this.GetAddFieldCommand(addFieldDialog.NewName,
						addFieldDialog.NewFieldType, 0));

					// Result children follow the command order, so index 1 holds the create-field
					// result, and its field child describes the new field.
					XmlNodeList resultNodes = result.SelectNodes("*");

					((ENCCollection)((IAddinHostContainer)this.mSectionType).Collection).AppendConfigurationVersion(resultNodes);
					XmlElement newFieldNode = (XmlElement)resultNodes[1].SelectSingleNode("field");
					ENCField newField = new ENCField((ENCConnection)this.Connection, this.mSectionType, newFieldNode);
					// The field goes in at the index carried by the returned XML rather than being
					// appended.
					this.Add(newField, newField.Index);
					return newField;
				}
				finally
				{
					System.Windows.Forms.Application.UseWaitCursor = currentUseWaitCursor;
				}
			}
			else
			{
				System.Windows.Forms.Application.UseWaitCursor = currentUseWaitCursor;
			}
			return null;
		}

		string IManagedCollection.Name
		{
			get
			{
				return "Fields";
			}
		}

		string IManagedCollection.SingularName
		{
			get
			{
				return "Field";
			}
		}

		bool IManagedCollection.IsNewVisible
		{
			get
			{
				return true;
			}
		}

		bool IManagedCollection.IsSorted
		{
			get
			{
				return true;
			}
		}

		internal IList<IField> SortedFields
		{
			get
			{
				// Keys compare without regard to case, in the invariant culture. Two fields named
				// "Amount" and "amount" would collide, and SortedList.Add would throw
				// ArgumentException.
				SortedList<string, IField> result = new SortedList<string, IField>(StringComparer.InvariantCultureIgnoreCase);
				foreach (IField item in this)
				{
				  result.Add(item.Name,item); 
				}
			  return result.Values;
			}
		}
		#endregion
	}
}
