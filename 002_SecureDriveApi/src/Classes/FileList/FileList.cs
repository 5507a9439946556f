/*
 * FileList pairs a list of File entries with the last commit, and LastCommit has the same basis,
 * date and client shape as BasisResponse.
 */
using System.Collections.Generic;
using SecureDrive.Api.Classes.ClientList;


namespace SecureDrive.Api.Classes.FileList
{
    using Newtonsoft.Json;
    //Model
    public class FileList
    {
        public IList<File> files_list { get; set; }
        public LastCommit last_commit { get; set; }
    }

    public class LastCommit
    {
        public string basis { get; set; }
        public double date { get; set; }
        public ConnectedClient.ConnectedClient client { get; set; }
    }

    public class File
    {
        public string key { get; set; }
        public string etag { get; set; }
        public long size { get; set; }
        /// <summary>
        /// A double, unlike SearchedFile.lmtime, which is a DateTime, so times from the two file
        /// types need different handling.
        /// </summary>
        public double lmtime { get; set; }
    }
	//end Model

}
