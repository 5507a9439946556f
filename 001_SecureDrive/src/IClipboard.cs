 
/*
 * Platform clipboard contract; the copy reports success as a bool.
 */
namespace SecureDrive
{
    public interface IClipboard
    {
        bool CopyToClipboard(string text);
    }
}
