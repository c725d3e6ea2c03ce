using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The sub-boxes of an <see cref="ENCBox"/> within the layout of a section form.
	/// </summary>
	internal sealed class ENCBoxes : ENCObjectCollection<IBox>, IBoxes
	{
		/// <summary>
		/// The owning box, which becomes the container of every sub-box created here.
		/// </summary>
		private ENCBox mBox;
		private ENCSectionForm mForm;

		/// <summary>
		/// Creates the collection of sub-boxes of a box
		/// </summary>
		/// <param name="connection">the connection from which to obtain data when it is not already cached</param>
		/// <param name="box">the box that contains the boxes of this collection</param>
		/// <param name="form">the section form whose layout the boxes belong to</param>
		/// <param name="newData">the "box" elements of the sub-boxes, or null when they are not known yet</param>
		internal ENCBoxes(ENCConnection connection, ENCBox box, ENCSectionForm form, XmlNodeList newData)
			: base(connection, "box", box)
		{
			this.mBox = box;
			this.mForm = form;
			// With null no boxes are loaded, as when ENCBox.Children makes an empty collection.
			if (newData != null)
			{
				this.LoadXmlNodeList(newData);
			}
		}

		#region ENCObjectCollection Overrides

		/// <summary>
		/// Creates a sub-box from its "box" element.
		/// </summary>
		protected override IBox CreateENObject(XmlElement contents)
		{
			// Each sub-box gets this collection's box as its container and the same form, so
			// nesting follows the XML.
			return new ENCBox(this.Connection, this.mBox, this.mForm, contents);
		}

		#endregion
	}
}
