/*
 * Generic contract for IModel types: Select lists them, Update returns an int.
 */
using Lib.Model;
using System.Collections.Generic;

namespace Lib.Manager
{
    public interface IManager<T> where T : IModel
    {
        List<T> Select();

        int Update(T model);
    }
}
