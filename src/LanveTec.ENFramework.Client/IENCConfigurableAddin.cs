/*
 * Addin that is also a configuration object, with a Properties action returning bool.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	public interface IENCConfigurableAddin : IENAddin, IENConfigurationObject
	{
		bool Properties();
	}

}
