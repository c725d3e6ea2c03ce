/*
 * Hands a collection, an annotation that handlers may replace, and a fixed annotation-required
 * flag to saving-event handlers; the collection goes to the base constructor.
 */
using System.Collections.Generic;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
    /// <summary>
    /// This object is passed down to any event-handler that consumes the saving event
    /// </summary>
    public class CollectionSavingEventArgs : CollectionCancelEventArgs
    {
        private string annotation;
        private bool annotationRequired;

        #region Constructor
        /// <summary>
        /// Internal, so only this assembly creates it; both values are stored as given, null
        /// annotation included.
        /// </summary>
        internal CollectionSavingEventArgs(ICollection collection, string annotation, bool annotationRequired)
            : base(collection)
        {
            this.annotation = annotation;
            this.annotationRequired = annotationRequired;
        }
        #endregion

        #region Properties
        public string Annotation
        {
            get { return annotation; }
            set { annotation = value; }
        }

        /// <summary>
        /// Read-only: only the constructor sets this flag.
        /// </summary>
        public bool AnnotationRequired
        {
            get { return annotationRequired; }
        }
        #endregion
    }
}
