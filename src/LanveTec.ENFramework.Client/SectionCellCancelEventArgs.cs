/*
 * Cancelable event data for one section cell; a handler can set the inherited Cancel flag.
 */
using System.ComponentModel;

namespace LanveTec.ENFramework.Client
{
	public class SectionCellCancelEventArgs : CancelEventArgs
	{
		public SectionCellCancelEventArgs(ISectionCell sectionCell)
		{
			this.sectionCell = sectionCell;
		}

		public ISectionCell SectionCell
		{
			get{return sectionCell;}
		}
	
		ISectionCell sectionCell;
	}
}
