/*
 * Pairs an insert command with a check for whether inserting is possible.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IENDocumentInsertControl
	{
		bool CanInsert();
		void InsertCommand();
	}
}
