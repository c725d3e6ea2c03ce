using System.Windows.Forms;
using LanveTec.ENFramework.Server;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Asks whether a section with the given configuration may be added to a container.
	/// </summary>
	public class SectionAddQuestionEventArgs : QuestionEventArgs
	{
		/// <summary>
		/// The container the section is to be added to.
		/// </summary>
		private IENSectionContainer container;

		/// <summary>
		/// The configuration of the section to add.
		/// </summary>
		private ISectionConfiguration sectionConfiguration;

		/// <summary>
		/// Both arguments are stored as given, without null checks. Handlers answer through the
		/// QuestionEventArgs base.
		/// </summary>
		public SectionAddQuestionEventArgs(IENSectionContainer container, ISectionConfiguration sectionConfiguration)
		{
			this.container = container;
			this.sectionConfiguration = sectionConfiguration;
		}

		public IENSectionContainer Container
		{
			get { return container; }
		}

		public ISectionConfiguration SectionConfiguration
		{
			get { return sectionConfiguration; }
		}
	}
}
