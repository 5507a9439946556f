/*
 * Pairs a FileListStatusType value with a message string.
 */
using System;

namespace SecureDrive.Model.FileList
{
	public class FileListStatus
	{
        public FileListStatusType status { get; set; }
        public String message { get; set; }
	}
}
