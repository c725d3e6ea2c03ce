/*
 * Builds one layout box of a section form from its XML element. Through ENCBoxes, which creates an
 * ENCBox for each child "box" element, it reads its whole subtree recursively.
 */
using System.Globalization;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	internal sealed partial class ENCBox : IENContainer
	{
		/// <summary>
		/// Reads a box of a section form from its element: its sizes (in twips), weight, orientation,
		/// the field it shows, its commands and form tools, and its sub-boxes.
		/// </summary>
		internal ENCBox(IConnection connection, ENCBox container, ENCSectionForm form, XmlElement contents)
			: base(connection, container == null ? (IENKeyedObject)form : container,
				contents.HasAttribute("key") ? new Key(contents.GetAttribute("key")) : null,
				contents.GetAttribute("name"),
				contents.HasAttribute("position") ? NonNull.NonNullNumber(contents.GetAttribute("position")) - 1 : 0)
		{
			// The base index is the 1-based position attribute minus one, so position="3" gives
			// index 2, and a box without the attribute gets 0. A top-level box has a null
			// container and is contained by the form instead.
			mForm = form;
			mContainer = container;
			mMinWidth = NonNull.NonNullNumber(contents.GetAttribute("minWidth"));
			mMinHeight = NonNull.NonNullNumber(contents.GetAttribute("minHeight"));
			mPreferredWidth = NonNull.NonNullNumber(contents.GetAttribute("preferredWidth"));
			mPreferredHeight = NonNull.NonNullNumber(contents.GetAttribute("preferredHeight"));
			mMaxWidth = NonNull.NonNullNumber(contents.GetAttribute("maxWidth"));
			mMaxHeight = NonNull.NonNullNumber(contents.GetAttribute("maxHeight"));
			// When the weight is absent it defaults to 1; otherwise it is parsed with the
			// invariant culture, so "0.5" reads the same under any locale.
			mWeight = contents.HasAttribute("weight") ? float.Parse(contents.GetAttribute("weight"), NumberFormatInfo.InvariantInfo) : 1;
			// Any value other than "horizontal", including a missing attribute, gives Vertical.
			mOrientation = contents.GetAttribute("orientation") == "horizontal" ? BoxOrientation.Horizontal : BoxOrientation.Vertical;
			mIsNameVisible = ENXmlConvert.ToBoolean(contents.GetAttribute("isNameVisible"));
			mIsMaxButtonVisible = ENXmlConvert.ToBoolean(contents.GetAttribute("isMaxButtonVisible"));
			XmlElement fieldNode = (XmlElement)contents.SelectSingleNode("field");
			if (fieldNode != null && fieldNode.HasAttribute("key"))
				mFieldKey = new Key(fieldNode.GetAttribute("key"));
			mCommandNodeList = contents.SelectNodes("command");
			formToolNodeList = contents.SelectNodes("formTool");
			// Sub-boxes receive this box as their container and share the same form.
			mChildren = new ENCBoxes((ENCConnection)connection, this, form, contents.SelectNodes("box"));
		}
	}
}
