/*
 * Configurable addin command whose members all have the (sender, args) event-handler shape, so
 * they can be subscribed directly. Between them they answer enabled and visible questions, pick a
 * tool style, load menus and react to tool and menu clicks.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	public interface IENCommand : IENAddin, IENConfigurationObject
	{
		void GetIsEnabled(object sender, QuestionEventArgs e);
		void GetIsVisible(object sender, QuestionEventArgs e);
		void GetStyle(object sender, ToolGetTypeEventArgs e);
		void LoadMenus(object sender, ToolMenuLoadEventArgs e);
		void MenuClicked(object sender, ToolMenuItemClickedEventArgs e);
		void Clicked(object sender, ToolClickedEventArgs e);
	}
}
