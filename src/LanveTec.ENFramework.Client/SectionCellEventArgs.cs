/*
 * Event data carrying a single section cell, set once in the constructor and exposed read-only.
 */
using System;

namespace LanveTec.ENFramework.Client
{
    public class SectionCellEventArgs : EventArgs
    {
        #region "Constructors and destructors"
        public SectionCellEventArgs(ISectionCell sectionCell)
        {
            this.sectionCell = sectionCell;
        }
        #endregion

        #region "Local variables"
        private ISectionCell sectionCell;
        #endregion

        #region "Properties"
        public ISectionCell SectionCell
        {
            get { return sectionCell; }
        }
        #endregion
    }
}
