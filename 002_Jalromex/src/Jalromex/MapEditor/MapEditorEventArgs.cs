using Jalromex.UI;

namespace Jalromex.Editors
{
	/// <summary>
	/// A message to the MapEditor from one of its widgets: which kind it is, a number
	/// (a button, a contact, a layer...) and an object (a size, a rectangle, an entity...)
	/// as the editor's handler for that kind reads them. No widget takes it, so the UI hands
	/// it to the editor's MessageHandler.
	/// </summary>
	public class MapEditorEventArgs : UiEventArgs
	{
		private MapEditor.MapEditorMessages mMessage;
		private int mData;
		private object mDataObject;

		public MapEditorEventArgs(MapEditor.MapEditorMessages message, int data, object dataObject)
		{
			mMessage = message;
			mData = data;
			mDataObject = dataObject;
		}

		public MapEditor.MapEditorMessages Message
		{
			get { return mMessage; }
		}

		public int Data
		{
			get { return mData; }
		}

		public object DataObject
		{
			get { return mDataObject; }
		}
	}
}
