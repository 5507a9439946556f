/*
 * Wraps a list of SearchedFile entries; fileList is null until assigned.
 */
using System.Collections.Generic;

namespace SecureDrive.Model.Search
{
	public class SearchResult
	{
		public List<SearchedFile> fileList { get; set; }
	}
}
