namespace PRILALIO.SDK.Internal.Service.Legal.Models
{
    /// <summary>
    /// Document with Frontpage data.
    /// </summary>
    internal class DocumentFrontpage
    {
        /// <summary>
        /// Title of document.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Type of document (disclaimer, tos etc).
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Is document required?
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Should document be shown only once?
        /// </summary>
        public bool ShowOncePerInstall { get; set; }
    }
}
