using System;
using System.Xml;
using System.Collections.Generic;
using LanveTec.ENFramework;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A command of a collection type, section type or box, run from the menus of the views;
	/// its add-in (an <see cref="IENCommand"/>) and its command listeners decide what it does.
	/// </summary>
	/// <category>Tool</category>
	public sealed class ENCCommand : ENCTool, IManagedContainer
	{
		/// <summary>
		/// Creates a command from its XML.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="contents">The command's element.</param>
		/// <param name="container">The object whose command this is.</param>
		/// <param name="commands">The commands of the container.</param>
		internal ENCCommand(IConnection connection, XmlElement contents, IAddinHostContainer container, IAddinHosts commands)
			: base(connection, contents, container, commands, NonNull.NonNullString(contents.GetAttribute("progID")))
		{
		}

		/// <summary>
		/// Must name the same attribute the constructor reads, "progID".
		/// </summary>
		protected override string ImplementationAttributeName
		{
			get { return "progID"; }
		}

		protected override string NodeName
		{
			get { return "command"; }
		}

		protected override string DescriptionNoun
		{
			get { return "command"; }
		}

		protected override string TitleNoun
		{
			get { return "Command"; }
		}

		#region IManagedContainer Members

		/// <summary>
		/// Only the command listeners are exposed as a managed list.
		/// </summary>
		IEnumerable<IManagedCollection> IManagedContainer.GetManagedLists()
		{
			List<IManagedCollection> result = new List<IManagedCollection>();
			result.Add((IManagedCollection)CommandListeners);
			return result;
		}

		#endregion
	}
}
