/*
 * Holds an RGBA colour as four floats, converts to and from System.Drawing.Color, and adds,
 * subtracts and multiplies component by component.
 */
using System;
using System.Drawing;

namespace Jalromex.Core
{
	/// A floating point RGBA colour, each component from 0 to 1
	public struct ColorF
	{
		public static ColorF Red
		{
			get { return new ColorF(1, 0, 0, 1); }
		}

		public float R;
		public float G;
		public float B;
		public float A;

		public ColorF(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public ColorF(Color c)
		{
			R = c.R / 255.0f;
			G = c.G / 255.0f;
			B = c.B / 255.0f;
			A = c.A / 255.0f;
		}

		public Color GetColor()
		{
			return Color.FromArgb(ToByte(A), ToByte(R), ToByte(G), ToByte(B));
		}

		public override string ToString()
		{
			return "(" + R + "," + G + "," + B + "," + A + ")";
		}

		/// <summary>
		/// The arithmetic operators never clamp, so components can leave 0..1; only GetColor clamps
		/// them.
		/// </summary>
		public static ColorF operator +(ColorF lhs, ColorF rhs)
		{
			return new ColorF(lhs.R + rhs.R, lhs.G + rhs.G, lhs.B + rhs.B, lhs.A + rhs.A);
		}

		public static ColorF operator -(ColorF lhs, ColorF rhs)
		{
			return new ColorF(lhs.R - rhs.R, lhs.G - rhs.G, lhs.B - rhs.B, lhs.A - rhs.A);
		}

		public static ColorF operator *(ColorF lhs, float rhs)
		{
			return new ColorF(lhs.R * rhs, lhs.G * rhs, lhs.B * rhs, lhs.A * rhs);
		}

		public static ColorF operator *(ColorF lhs, ColorF rhs)
		{
			return new ColorF(lhs.R * rhs.R, lhs.G * rhs.G, lhs.B * rhs.B, lhs.A * rhs.A);
		}

		private static int ToByte(float component)
		{
			// Clamps to 0..1, scales, then rounds: 0.5 gives 127.5, which rounds to 128
			// (Math.Round sends halves to the even neighbour); -0.2 gives 0.
			return (int)Math.Round(Math.Max(0.0f, Math.Min(1.0f, component)) * 255);
		}
	}
}
