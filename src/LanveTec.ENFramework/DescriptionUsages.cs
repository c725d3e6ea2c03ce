/*
 * Flag values, each one distinct bit of a 64-bit long, that combine with | to say where a
 * description is shown and how it is worded; bits 0 through 31 are in use.
 */
using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Where an object's description is shown, and so how it is worded.
	/// </summary>
	[Flags]
	public enum DescriptionUsages : long
	{
		/// <summary>
		/// None is zero, so it tests as absent in any combination; ENList's parameterless
		/// Description passes it.
		/// </summary>
		None = 0,
		ActionDescription = 1L << 0,
		Agnostic = 1L << 1,
		CaseModify = 1L << 2,
		CollectionType = 1L << 3,
		Concise = 1L << 4,
		Context = 1L << 5,
		DescribeAupdatedTitle = 1L << 6,
		ForContentView = 1L << 7,
		General = 1L << 8,
		HighLevel = 1L << 9,
		Label = 1L << 10,
		List = 1L << 11,
		ManagedObjectDescription = 1L << 12,
		ManagedObjectTitle = 1L << 13,
		MenuText = 1L << 14,
		Name = 1L << 15,
		NoPath = 1L << 16,
		Presentation = 1L << 17,
		Property = 1L << 18,
		Qualified = 1L << 19,
		RefreshLabel = 1L << 20,
		SavingContext = 1L << 21,
		ShortPresentation = 1L << 22,
		Simple = 1L << 23,
		StartSentence = 1L << 24,
		TerminateWithPeriod = 1L << 25,
		Title = 1L << 26,
		TypeOnly = 1L << 27,
		Unqualified = 1L << 28,
		UpdatedContext = 1L << 29,
		UseName = 1L << 30,
		/// <summary>
		/// 1L &lt;&lt; 31 is 2147483648, which fits only because the enum is based on long.
		/// </summary>
		WithOwnerType = 1L << 31
	}
}
