/*
 * Holds the data for a help mode. HelpModeWindowArgs carries an integer result. HelpModeTextBox
 * pairs a rectangle with a text index and its own alpha. HelpModeStage groups boxes under a camera
 * focus point and a scale, with AddBox appending to the same list that Boxes returns.
 */
using System.Collections.Generic;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.UI;
using Jalromex.Maths;

namespace Dyson
{
	public class HelpModeWindowArgs : UiEventArgs
	{
		public int Result;
		public HelpModeWindowArgs(int result)
		{
			Result = result;
		}
	}

	class HelpModeTextBox
	{
		public RectangleF Box;
		int mTextIndex;
		public float Alpha = 1.0f;

		public HelpModeTextBox(RectangleF box, int text)
		{
			Box = box;
			mTextIndex = text;
		}

		public int TextIndex
		{
			get { return mTextIndex; }
			set { mTextIndex = value; }
		}
	}

	class HelpModeStage
	{
		List<HelpModeTextBox> mBoxes = new List<HelpModeTextBox>();
		Vector3f mCameraFocus;
		float mScale;

		/// <summary>
		/// A stage's alpha starts at 0, while each box's alpha starts at 1.
		/// </summary>
		public float Alpha = 0.0f;

		public HelpModeStage(Vector3f camTarget, float scale)
		{
			CameraFocus = camTarget;
			Scale = scale;
		}

		internal List<HelpModeTextBox> Boxes
		{
			get { return mBoxes; }
		}

		public Vector3f CameraFocus
		{
			get { return mCameraFocus; }
			set { mCameraFocus = value; }
		}

		public float Scale
		{
			get { return mScale; }
			set { mScale = value; }
		}

		public void AddBox(HelpModeTextBox box)
		{
			mBoxes.Add(box);
		}
	}
}
