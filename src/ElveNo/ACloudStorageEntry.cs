/*
 * Plain value type holding one cloud-stored file's metadata; as a struct it is copied on
 * assignment, so changing a copy leaves the original as it was.
 */
using System;

namespace ElveNo
{
    /// <summary>
    /// Describes a file kept in cloud storage.
    /// </summary>
    public struct ACloudStorageEntry
    {
        public string Hash { get; set; }
        public string Path { get; set; }
        public bool IsPublic { get; set; }
        public string UserAgent { get; set; }
        public DateTime? Modified { get; set; }
        public string Id { get; set; }
        public string Owner { get; set; }
        public int ContentLength { get; set; }
        public string Game { get; set; }
        /// <summary>
        /// Nullable like Modified, so a default instance leaves both dates null.
        /// </summary>
        public DateTime? Created { get; set; }
    }
}
