/*
 * Rewrites a command written with named @parameters into the positional ? form that OleDb expects,
 * rebuilding the parameter list in the order the names appear in the text.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lib.DB;

public static class OleDbCommandExtensions
{
    public static void SortNamedParameters(this OleDbCommand command)
    {
        var newParameters = new List<OleDbParameter>();
        // Each occurrence gets its own copy, so "a=@x OR b=@x" yields two parameters. A name with
        // no matching parameter still becomes ? but gets no parameter.
        command.CommandText = Regex.Replace(command.CommandText, @"(@\[?\w*\]?)", match =>
        {
            var param = command.Parameters.OfType<OleDbParameter>().FirstOrDefault(a => a.ParameterName == match.Groups[1].Value);
            if (param != null)
            {
                var parameterIndex = newParameters.Count;
                var newParam = command.CreateParameter();
                newParam.OleDbType = param.OleDbType;
                newParam.ParameterName = $"@parameter{parameterIndex.ToString(CultureInfo.InvariantCulture)}";
                newParam.Value = param.Value;
                newParameters.Add(newParam);
            }
            return "?";
        });
        command.Parameters.Clear();
        command.Parameters.AddRange(newParameters.ToArray());
    }
}
