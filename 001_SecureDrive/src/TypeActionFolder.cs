/*
 * Names three folder actions, whose underlying ints are 0, 1 and 2 in declaration order.
 */
namespace SecureDrive
{
    public enum TypeActionFolder
    {
        Move,

        Upload,
        
        Navigate
    }
}
