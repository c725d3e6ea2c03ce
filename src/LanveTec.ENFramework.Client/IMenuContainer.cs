/*
 * Menu builder that accepts separators and items carrying enabled and checked flags and a tag.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IMenuContainer
	{
		void Add(string name, bool isEnabled, bool isChecked, object tag);
		void AddSeparator();
	}

}
