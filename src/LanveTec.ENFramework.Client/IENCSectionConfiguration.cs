/*
 * Extends ISectionConfiguration with events for adding, deleting, duplicating, moving and renaming
 * a section. Each operation has three events: an Enabled query, an -ing event and an -ed event. It
 * also adds a ContentChanged event and a setter that takes an encoded icon string.
 */
using System;

namespace LanveTec.ENFramework.Client
{
	public interface IENCSectionConfiguration : ISectionConfiguration
	{
		//These events allow the application to get involved in dealing with the selected
		// section containment cell (such as handling the overall commands, etc.)

		event EventHandler<SectionAddEnabledEventArgs> SectionAddEnabled;
		event EventHandler<SectionAddingEventArgs> SectionAdding;
		event EventHandler<SectionAddedEventArgs> SectionAdded;
		
		/// <summary>
		/// Delete and rename share SectionQuestionEventArgs for their enabled check, while add,
		/// duplicate and move each have their own args type.
		/// </summary>
		event EventHandler<SectionQuestionEventArgs> SectionDeleteEnabled;
		/// <summary>
		/// Deleting uses the general SectionCancelEventArgs, unlike the other -ing events, which
		/// have operation-specific args types.
		/// </summary>
		event EventHandler<SectionCancelEventArgs> SectionDeleting;
		event EventHandler<SectionEventArgs> SectionDeleted;

		event EventHandler<SectionDuplicateEnabledEventArgs> SectionDuplicateEnabled;
		event EventHandler<SectionDuplicatingEventArgs> SectionDuplicating;
		event EventHandler<SectionDuplicatedEventArgs> SectionDuplicated;

		event EventHandler<SectionMoveEnabledEventArgs> SectionMoveEnabled;
		event EventHandler<SectionMovingEventArgs> SectionMoving;
		event EventHandler<SectionEventArgs> SectionMoved;

		event EventHandler<SectionQuestionEventArgs> SectionRenameEnabled;
		event EventHandler<SectionRenamingEventArgs> SectionRenaming;
		event EventHandler<SectionEventArgs> SectionRenamed;

		event EventHandler<ContentChangedEventArgs> ContentChanged;

		void SetEncodedIcon(string value);
	}

}
