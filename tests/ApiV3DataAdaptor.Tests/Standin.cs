/*
 * Holds the shared test helpers: setting the environment variable that names the data file, and
 * building TField and SecurityAdaptor lists. Their labels are derived from each mnemonic or name
 * by appending " label", which the tests then assert on. The variable is process-wide, which is
 * why the assembly disables test parallelization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApiV3DataAdaptor;
using ExpressData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApiV3DataAdaptor.Tests
{
    /// <summary>
    /// Points the stand-in Session at the tests' data file and builds the data model as the add-in does.
    /// </summary>
    public static class Standin
    {
        /// <summary>
        /// data.json is looked for in the same directory as the test assembly.
        /// </summary>
        public static readonly string DataFile = Path.Combine(Path.GetDirectoryName(typeof(Standin).Assembly.Location), "data.json");

        public static void UseData(bool present = true)
        {
            // Passing null removes the variable. The reference tests use this to make session
            // start fail.
            Environment.SetEnvironmentVariable("BLPAPI_STANDIN_DATA", present ? DataFile : null);
        }

        public static List<TField> Fields(params string[] mnemonics)
        {
            return mnemonics.Select(mnemonic => new TField { DynamicMnemonic = mnemonic, DynamicDisplayLabel = mnemonic + " label" }).ToList();
        }

        public static string[] Texts(object[] row)
        {
            // Calls ToString on each cell, so a null cell would throw NullReferenceException.
            return row.Select(cell => cell.ToString()).ToArray();
        }

        public static List<SecurityAdaptor> Securities(params string[] names)
        {
            return names.Select(name => new SecurityAdaptor(new TSimpleSecurity { name = name, displayLabel = name + " label" }, null, null)).ToList();
        }
    }
}
