/*
 * A Xamarin.Forms view that holds an item's key, folder path and label as one-way bindable
 * properties. It also holds plain per-platform image settings, a parent page and a cell event
 * delegate, and IsImage works out from the key's extension whether the item is a bitmap image.
 */
using System;

using Xamarin.Forms;

namespace SecureDrive
{
	public class PreviewDetail : View
	{
		/// <summary>
		/// Each bindable property defaults to null and binds one-way, from source to view.
		/// </summary>
		public static readonly BindableProperty ItemKeyProperty = BindableProperty.Create<PreviewDetail, string>(p => p.ItemKey, null, BindingMode.OneWay);

		public static readonly BindableProperty FolderPathProperty = BindableProperty.Create<PreviewDetail, string>(p => p.FolderPath, null, BindingMode.OneWay);

		public static readonly BindableProperty LabelProperty = BindableProperty.Create<PreviewDetail, string>(l => l.Label, null, BindingMode.OneWay);

		public string ItemKey 
		{
			get { return (string)GetValue (ItemKeyProperty); }
			set { SetValue (ItemKeyProperty, value);}
		}

		public Page ParentPage { get; set; }


		public string FolderPath 
		{
			get { 
				return (string)GetValue (FolderPathProperty);
			}
			set { SetValue (FolderPathProperty, value);
			}
		}

		public string Label 
		{
			get { return (string)GetValue (LabelProperty); }
			set { SetValue (LabelProperty, value); }
		}

		public  int AndroidImageResourceID {get; set;} 

		public string iOSImageFilename {get; set;} 

		public bool IsImage
		{
			get { 
				string extension = System.IO.Path.GetExtension(ItemKey); 

				if (extension.Length > 0)
				{
					// Drops the leading dot and lowercases, so "photo.JPG" gives "jpg" and returns
					// true; a key with no extension gives an empty string and returns false.
					string subExt = extension.Remove (0, 1).ToLower ();


					switch (subExt)
					{
						case  "bmp":
						case  "jpg":
						case  "png":
						case  "jpeg":
						case  "tiff":
						case  "tif":
							return true;
					}
					return false;
				}
				return false;
			}
		}


		public IFileCellDelegate cellEventDelegate {get; set;}



	}
}
