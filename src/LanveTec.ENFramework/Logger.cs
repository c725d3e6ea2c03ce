namespace LanveTec.ENFramework.Configuration
{
	/// <summary>
	/// The logger of the configuration tier. The client names it only through a using alias and uses none of its members.
	/// </summary>
	public class Logger
	{
	}
}
