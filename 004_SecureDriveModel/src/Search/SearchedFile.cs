/*
 * Describes one search hit by key, etag, size and a DateTime lmtime; plain data.
 */
using System;

namespace SecureDrive.Model.Search
{
    public class SearchedFile
    {
        public string key { get; set; }

        public string etag { get; set; }

        public long size { get; set; }

        public DateTime lmtime { get; set; }
    }
}
