using Xamarin.Forms;

namespace SecureDrive
{
	/// <summary>
	/// One-digit PIN box of SetPINPage and RequestPINPage (masked on Android by PinEntryRenderer).
	/// Text starts empty, so Length and Text.Length can be read before anything is typed.
	/// </summary>
	public class PinEntry : Entry
	{
		public class PinEntryParams
		{
			public int MaxLength { get; set; }
		}

		public PinEntry (PinEntryParams pinEntryParams)
		{
			MaxLength = pinEntryParams.MaxLength;
			Keyboard = Keyboard.Numeric;
			Text = string.Empty;
		}

		public int Length
		{
			get { return Text.Length; }
		}
	}
}
