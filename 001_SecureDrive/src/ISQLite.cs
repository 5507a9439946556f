/*
 * Declares one method through which implementers supply an SQLite SQLiteConnection.
 */
using SQLite;

namespace SecureDrive
{
    public interface ISQLite
    {
        
        SQLiteConnection GetConnection();
    }
}
