/*
 * Inputs for building a request: securities, fields, option strings, overrides, an aggregate flag,
 * an interval and caller state; only Fields, OptionsList, IsAggregate and Interval can be
 * reassigned.
 */
using ExpressData;
using System.Collections.Generic;

namespace ApiV3DataAdaptor
{
    public interface IRequestArguments
    {
        List<SecurityAdaptor> Securities { get; }
        List<TField> Fields { get; set; }
        List<string> OptionsList { get; set; }
        List<RequestOverride> Overrides { get; }
        bool IsAggregate { get; set; }
        int Interval { get; set; }
        object State { get; }
    }
}
