/*
 * Value type holding four public float fields, copied whole on each assignment.
 */
namespace Dyson.Generation
{
	public struct Datablock
	{
		public float X,Y,Angle,Distance;
	}
}
