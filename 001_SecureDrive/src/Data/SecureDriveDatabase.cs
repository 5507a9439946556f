/*
 * Reads and writes AppVariables rows through a SQLite connection taken from the platform's ISQLite
 * service, and creates the table when the object is built. Every query and write locks one static
 * object shared by all instances, so calls from different threads run one at a time. SaveItem
 * updates only the first row's record and inserts anything else, while ClearItem blanks the key
 * fields and saves them through App.Database.
 */
using System.Collections.Generic;
using System.Linq;
using SecureDrive.Models;

namespace SecureDrive.Data
{
    public class SecureDriveDatabase
    {
        static readonly object locker = new object();
        SQLite.SQLiteConnection database;

        public SecureDriveDatabase()
        {
            database = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            database.CreateTable<AppVariables>();
        }

        public IEnumerable<AppVariables> GetItems()
        {
            lock (locker)
            {
                return database.Table<AppVariables>().ToList();
            }
        }

        public int Count()
        {
            lock (locker)
            {
                return database.Table<AppVariables>().Count();
            }
        }

        public AppVariables GetFirstItem()
        {
            lock (locker)
            {
                return database.Query<AppVariables>("SELECT * FROM [AppVariables]").FirstOrDefault();
            }
        }

        public AppVariables GetItem(int id)
        {
            lock (locker)
            {
                return database.Table<AppVariables>().FirstOrDefault(x => x.ID == id);
            }
        }

        public int SaveItem(AppVariables item)
        {
            lock (locker)
            {
                // The nested lock taken in GetFirstItem does not block, because C# locks are
                // reentrant on the same thread.
                var appVariables = GetFirstItem();
                var currentID = 0;

                if(appVariables != null)
                {
                    currentID = appVariables.ID;
                }

                // Example: if the first row has ID 1, an item with ID 1 is updated and 1 is
                // returned, while an item with ID 0 is inserted and Insert's result is returned.
                if (currentID == item.ID)
                {
                    database.Update(item);
                    return item.ID;
                }
                else
                {
                    return database.Insert(item);
                }
            }
        }

        public int DeleteItem(int id)
        {
            lock (locker)
            {
                return database.Delete<AppVariables>(id);
            }
        }

        public int EraseAllItems()
        {
            lock (locker)
            {
                return database.DeleteAll<AppVariables>();
            }
        }

        public void ClearItem(AppVariables item)
        {
            item.PrivateKey = "";
            item.PublicKey = "";
            item.ClientID = "";
            item.MK = "";

            App.Database.SaveItem(item);
        }
    }
}
