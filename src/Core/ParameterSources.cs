/*
 * Lists possible parameter origins; Unknown, being first, is the enum's default value.
 */
using System.Security;

namespace MyWays.Core
{
    public enum ParameterSources
    {
        Unknown,
        Default,
        XML,
        RecordString
    }
}
