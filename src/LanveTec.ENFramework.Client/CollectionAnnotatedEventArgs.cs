/*
 * Event data for a collection event that can be cancelled and carries an annotation. InAutosave is
 * fixed at construction, while Annotation and AnnotationRequired are writable so that handlers can
 * supply or change them.
 */
namespace LanveTec.ENFramework.Client
{
    public class CollectionAnnotatedEventArgs : CollectionCancelEventArgs
    {
        #region "Constructors and destructors"
        /// <summary>
        /// Only code in the same assembly can create this. The collection goes to the cancelable
        /// base class.
        /// </summary>
        internal CollectionAnnotatedEventArgs(ICollection collection, bool inAutosave, string annotation, bool annotationRequired)
            : base(collection)
        {
            this.inAutosave = inAutosave;
            this.annotation = annotation;
            this.annotationRequired = annotationRequired;
        }
        #endregion

        #region "Local variables"
        private bool inAutosave;
        private string annotation;
        private bool annotationRequired;
        #endregion

        #region "Properties"
        public bool InAutosave
        {
            get { return inAutosave; }
        }

        public string Annotation
        {
            get { return annotation; }
            set { annotation = value; }
        }

        public bool AnnotationRequired
        {
            get { return annotationRequired; }
            set { annotationRequired = value; }
        }
        #endregion
    }
}
