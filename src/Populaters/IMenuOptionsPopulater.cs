/*
 * Contract for adding menu options to a list passed by ref, so an implementation may replace it.
 */
using Ralrolio.Core.Domain.Entities.MenuOption;
using Ralrolio.Core.Infraestructure.Data.Initializers.Populaters;
using System.Collections.Generic;

namespace Ralrolio.Core.Infraestructure.Data.Populaters
{
    public interface IMenuOptionsPopulater
    {
        void AddMenuOptions(ref IList<MenuOption> menuOptions);
    }
}
