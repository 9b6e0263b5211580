using System.Drawing;
using System.Windows.Forms;
using SdlDotNet;
using Jalromex.Drawing;

namespace Jalromex.UI.Legacy
{
	/// <summary>
	/// Command manager class providing abstracted acess to a filesystem
	/// </summary>
	public class FileDialog : FileList
	{
		TextEntryDialog mTextEntryDialog = new TextEntryDialog("file:", true, true, true);

		/// <summary>
		/// Constructs the directory manager and scans the directory based on a specified mask
		/// </summary>
		/// <param name="mask">Wildcard filemask to scan</param>
		public FileDialog( string path, string mask, GraphicBox box, BitmapFont font, Rectangle dimensions, string scrollBarFileName)
			:base(path, mask, box, font, dimensions, scrollBarFileName)
		{
		}

		public override void Update()
		{
			base.Update();

			// -1 means no selection. While an item is selected, every Update overwrites the entry
			// text with that item's name.
			if (mSelected != -1)
			{
				mTextEntryDialog.Result = mNameList[mSelected];
			}
		}

		public override void Draw()
		{
			base.Draw();

			// The entry box sits below the list with a gap of two borders. It is two lines tall
			// plus one border.
			mTextEntryDialog.Draw(mBackgroundBox, mFont, new Rectangle(
				mDimensions.Left, 
				mDimensions.Bottom + mBackgroundBox.Border * 2, 
				mDimensions.Width, 
				mFont.LineHeight * 2 + mBackgroundBox.Border));
		}
	}
}
