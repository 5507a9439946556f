/*
 * Search input with a query, a sort key and a reverse flag, and results as a list of found files
 * with key, etag, size and modification time.
 */
namespace SecureDrive.Api.Classes.Search
{
    using SecureDrive.Api.Enum;
    using SecureDrive.Api.Interfaces.Search;
    using System;
    using System.Collections.Generic;

    public class SearchParams : ISearchParams
    {
        public string query { get; set; }
        public SearchSortOrderEnum order_by { get; set; }
        public bool reverse { get; set; }
    }

    public class SearchList
    {
        public IList<SearchedFile> fileList { get; set; }
    }

    public class SearchedFile
    {
        public string key { get; set; }
        public string etag { get; set; }
        public long size { get; set; }
        /// <summary>
        /// DateTime here, whereas File.lmtime in FileList is a double.
        /// </summary>
        public DateTime lmtime { get; set; }
    }
}
