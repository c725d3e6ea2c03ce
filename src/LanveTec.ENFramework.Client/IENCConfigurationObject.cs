/*
 * Collection object that can append its save command into an XmlDocument.
 */
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface IENCConfigurationObject : IENCollectionObject
	{
		void AppendSaveCommand(XmlDocument doc);
	}
}
