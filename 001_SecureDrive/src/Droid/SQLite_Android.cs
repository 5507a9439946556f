/*
 * Supplies the SQLite connection through the Xamarin.Forms dependency service. The database file
 * sits in the documents folder, and when it is missing the bundled raw resource is copied there
 * before the connection is opened on that path.
 */
using System;
using System.IO;

using Xamarin.Forms;
using SecureDrive.Droid;
using SecureDrive.Model;

[assembly: Dependency(typeof(SQLite_Android))]
namespace SecureDrive.Droid
{
    public class SQLite_Android : ISQLite
    {
        public SQLite_Android()
        {
        }
        #region ISQLite implementation
        public SQLite.SQLiteConnection GetConnection()
        {
            var sqliteFilename = "SecureDrive.db3";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); // Documents folder


            string path = Path.Combine(documentsPath, sqliteFilename);
            Console.WriteLine(path);
            // The copy runs only when the file is absent, so an existing database and its data are
            // kept.
            if (!File.Exists(path))
            {
                var s = Forms.Context.Resources.OpenRawResource(Resource.Raw.SecureDrive);

                FileStream writeStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                ReadWriteStream(s, writeStream);
            }

            // Create the connection  
            return new SQLite.SQLiteConnection(path, true);
        }


        /// <summary>
        /// Copies 256-byte chunks until Read returns 0, then closes both streams.
        /// </summary>
        void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            // write the required bytes  
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();
        }
        #endregion
    }
}
