/*
 * Empty base for entity setup data, which subclasses such as EI_Dynamic extend.
 */
namespace Jalromex.Entities
{
    public class EntityInitialisation
    {
        public EntityInitialisation()
        {
        
        }
    }
}
