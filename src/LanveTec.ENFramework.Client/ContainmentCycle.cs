/*
 * Section-set root that is never read-only, keys with the suffix "Cycle" and displays a fixed
 * cycle message. Its members are implemented explicitly, so they are reachable only through an
 * IENSectionSetRoot reference.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	class ContainmentCycle : IENSectionSetRoot
	{
		public override string ToString()
		{
			return "(Containment Cycle Detected)";
		}

		bool IENSectionSetRoot.ReadOnly
		{
			get
			{
				return false;
			}
		}

		string IENSectionSetRoot.KeySuffix
		{
			get
			{
				return "Cycle";
			}
		}
	}

}
