/*
 * Exception type carrying a message for drawing errors.
 */
using System;

namespace Jalromex.Drawing
{
	public class DrawingException : Exception
	{
		public DrawingException(string message)
			: base(message)
		{
		}
	}
}
