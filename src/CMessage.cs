/*
 * Maps fixed message keys to the English texts the plug-in shows, looked up with Get; the tests
 * compare tool tips and the progress window's state label against these same lookups.
 */
using System.Collections.Generic;

namespace Evneno.CountryKit.Water
{
    /// <summary>
    /// The texts the plug-in shows: tool tips, questions, stage labels and results.
    /// </summary>
    public class CMessage
    {
        private static readonly Dictionary<string, string> m_texts = new Dictionary<string, string>
        {
            { "CLEAN_HYDRAULIC", "Delete the hydraulic network" },
            { "POPULATE_HYDRAULIC", "Build the hydraulic network" },
            { "CLEAN_HYDRAULIC_ASK", "Delete all hydraulic knots and sections and unlink every feature from them?" },
            { "POPULATE_HYDRAULIC_ASK", "Build the hydraulic network from the water network?" },
            { "EXECUTED_PHASE_1", "Phase" },
            { "EXECUTED_PHASE_2", "of" },
            { "EXECUTED_PHASE_3", "executed" },
            { "OPERATION_TERMINATED_WITH_SUCCESS", "Operation terminated with success" },
            { "OPERATIONFAILED", "Operation failed" },
            { "INITIALIZE_TOPOLOGY_WA", "Initialize the topology WA first" },
            { "OPERATION_TERMINATED", "Operation terminated" }
        };

        public static string Get(string key)
        {
            // A key missing from the table throws KeyNotFoundException and a null key throws
            // ArgumentNullException; keys match case-sensitively, so there is no fallback text.
            return m_texts[key];
        }
    }
}
