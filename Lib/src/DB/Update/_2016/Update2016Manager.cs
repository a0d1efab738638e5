/*
 * Contract for listing models and updating one at a time, with each model carrying an EditState.
 */
using System.Collections.Generic;
using Lib.Enums;
using Lib.Helpers;

namespace Lib.DB.Update._2016 {
internal interface IManager2016<T> where T : IModel2016
{
    List<T> Select();
    int Update(T model);
}

public interface IModel2016
{
    EditState EditState { get; set; }
}

}
