/*
 * Contract for running raw SQL: queries map rows to TEntity, and commands return an int.
 */
using System.Collections.Generic;

namespace Ralrolio.Core.Infraestructure.Data
{
    public interface ISql
    {
        IEnumerable<TEntity> ExecuteQuery<TEntity>(string sqlQuery, params object[] parameters);

        int ExecuteCommand(string sqlCommand, params object[] parameters);
    }
}
