/*
 * Lets an item report its weight as a float through GetWeight.
 */
namespace Jalromex.Core
{
    public interface IWeightedItem
    {
        float GetWeight();
    }
}
