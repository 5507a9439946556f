namespace SecureDrive.BL.Interfaces
{
    /// <summary>
    /// The business-logic manager as registered in the container; callers use BLManager.Instance.
    /// </summary>
    public interface IBLManager
    {
    }
}
