/*
 * Event data carrying a list of references, which References returns exactly as it was passed to
 * the constructor.
 */
using System;
using System.Collections.Generic;

namespace LanveTec.ENFramework.Client
{
	public class ReferenceListEventArgs : EventArgs
	{
		private IList<IReference> references;

		public ReferenceListEventArgs(IList<IReference> references)
		{
			this.references = references;
		}

		public IList<IReference> References
		{
			get { return this.references; }
		}
	}
}
