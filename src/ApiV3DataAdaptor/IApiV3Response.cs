/*
 * Contract for a tabular result: columns and rows are built up through the Add methods, with
 * errors, fields, securities, caller state and a request id carried alongside.
 */
using System.Collections.Generic;

namespace ApiV3DataAdaptor
{
    public interface IApiV3Response
    {
        void AddRow(object[] row);
        void AddColumn(string columnName);
        void AddErrors(string error);
        void ClearColumns();
        List<Field> Fields { get; }
        List<SecurityAdaptor> Securities { get; }
        List<string> Columns { get; }
        List<object[]> Rows { get; }
        List<string> Errors { get; }
        bool HasErrors { get; }
        object State { get; set; }
        string RequestId { get; set; }
    }
}
