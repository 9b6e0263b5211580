/*
 * Tags a value's kind among four options, with None as default zero.
 */
using System;

namespace Dyson
{
	public enum VarValType
	{
		None, String, Int, Float
	}
}
