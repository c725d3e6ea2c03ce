/*
 * Declares a named configuration object and container that exposes its transition types and
 * ICollectionType, plus settable NewAnnotationLevel and ExistingAnnotationLevel values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IState : IENConfigurationObject, IENNamedObject, IENContainer
	{
		AnnotationLevel NewAnnotationLevel { get; set; }
		ITransitionTypes TransitionTypes { get; }
		AnnotationLevel ExistingAnnotationLevel { get; set; }
		ICollectionType CollectionType { get; }
	}
}
