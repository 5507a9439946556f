/*
 * A plain Entry subclass that adds nothing, used as the rename name field.
 */
using Xamarin.Forms;

namespace SecureDrive
{
	public class RenameEntry : Entry
	{
		public RenameEntry ()
		{
		}
	}
}
