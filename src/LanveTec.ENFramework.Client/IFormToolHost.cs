/*
 * Exposes the addin hosts that a form uses for its tools.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IFormToolHost
	{
		IAddinHosts HostFormTools { get; }
	}

}
