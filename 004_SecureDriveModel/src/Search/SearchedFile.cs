using System;

namespace SecureDrive.Model.Search
{
    /// <summary>
    /// One file entry returned by a search.
    /// </summary>
    public class SearchedFile
    {
        public string key { get; set; }

        public string etag { get; set; }

        /// <summary>
        /// Size is an int, so values above int.MaxValue cannot be represented here.
        /// </summary>
        public int size { get; set; }

        public DateTime lmtime { get; set; }
    }
}
