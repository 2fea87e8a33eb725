namespace IDCam.Library
{
    /// <summary>
    /// EventArgs for notifications about a change of the application version.
    /// </summary>
    public class ApplicationVersionChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// The application version
        /// </summary>
        private ApplicationVersionManager.ApplicationVersions _applicationVersion;
        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        public ApplicationVersionManager.ApplicationVersions ApplicationVersion
        {
            // Holds the version carried by a change notification; the setter stores the value
            // without validation, so any enum value, including undefined ones, passes through.
            get { return _applicationVersion; }
            set { _applicationVersion = value; }
        }
    }
}
