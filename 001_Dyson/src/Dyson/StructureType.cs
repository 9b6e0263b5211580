/*
 * Names three structure kinds; Dyson, listed first, is the default zero value.
 */
namespace Dyson
{
	enum StructureType
	{
		Dyson, Null, Defense
	}
}
