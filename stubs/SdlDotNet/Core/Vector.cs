// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
namespace SdlDotNet.Core
{
	/// <summary>
	/// A plain 3D position (used only by the old ProcGenGame sources). A value type:
	/// callers copy it and change the copy.
	/// </summary>
	public struct Vector
	{
		private float mX;
		private float mY;
		private float mZ;

		public Vector(float x, float y, float z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		public float X
		{
			get { return mX; }
			set { mX = value; }
		}

		public float Y
		{
			get { return mY; }
			set { mY = value; }
		}

		public float Z
		{
			get { return mZ; }
			set { mZ = value; }
		}
	}
}
