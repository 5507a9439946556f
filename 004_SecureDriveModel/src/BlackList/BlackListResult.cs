/*
 * Groups five string lists, kept apart by kind: folders, file patterns, contained text, extensions
 * and endings. Each list is null until it is set.
 */
using System.Collections.Generic;

namespace SecureDrive.Model.BlackList
{
	public class BlackListResult
	{

        public List<string> folders
        {
            get; set;
        }

        public List<string> file_patterns
        {
            get; set;
        }
        public List<string> contains
        {
            get; set;
        }

        public List<string> extensions
        {
            get; set;
        }

        public List<string> endswith
        {
            get; set;
        }
    }
}
