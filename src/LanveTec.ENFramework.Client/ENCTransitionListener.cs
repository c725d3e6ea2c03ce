using System;
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A transition listener: hosts an add-in that handles the transitions of its transition type.
	/// </summary>
	/// <category>Tool</category>
	internal sealed class ENCTransitionListener : ENCAddinHost
	{
		private ENCTransitionType mTransitionType;

		/// <summary>
		/// Creates a transition listener from its XML.
		/// </summary>
		/// <param name="transitionType">The transition type whose transitions the add-in listens to.</param>
		/// <param name="contents">The listener's element; its child, if any, holds the add-in's settings.</param>
		internal ENCTransitionListener(ENCTransitionType transitionType, XmlElement contents)
			: base(transitionType.Connection, transitionType, null, ((IAddinHostContainer)transitionType).Collection,
			new Key(contents.GetAttribute("key")), NonNull.NonNullString(contents.GetAttribute("name")),
			NonNull.NonNullNumber(contents.GetAttribute("position")) - 1,
			NonNull.NonNullString(contents.GetAttribute("storageProgID")))
		{
			mTransitionType = transitionType;
			// Only the first child element holds settings. Without one, the add-in's settings are
			// not initialized here.
			XmlElement settings = (XmlElement)contents.SelectSingleNode("*");
			if (settings != null)
				InitializeTag(settings);
		}

		/// <summary>
		/// Gets the transition listeners of the transition type (which may still be being
		/// created while this listener is).
		/// </summary>
		public override IAddinHosts Hosts
		{
			get { return mTransitionType.TransitionListeners; }
		}

		protected override string NodeName
		{
			// Matches the element name that the listener collection reads and creates.
			get { return "transitionListener"; }
		}

		protected override string DescriptionNoun
		{
			get { return "transition listener"; }
		}

		protected override string TitleNoun
		{
			get { return "Transition Listener"; }
		}
	}
}
