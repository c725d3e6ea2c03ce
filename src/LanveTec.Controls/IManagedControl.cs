/*
 * Contract for a control that offers data validation and a properties action.
 */
namespace LanveTec.Controls
{
	public interface IManagedControl
	{
		void ValidateData();
		void Properties();
	}
}
