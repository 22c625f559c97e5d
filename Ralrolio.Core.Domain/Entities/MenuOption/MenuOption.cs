/*
 * Entity with no members beyond its inherited int identifier.
 */
namespace Ralrolio.Core.Domain.Entities.MenuOption
{
    public class MenuOption : Entity
    {
    }
}
