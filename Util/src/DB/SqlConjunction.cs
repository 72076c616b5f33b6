/*
 * Defines an enum whose two values are And and Or, used as SQL conjunctions.
 */
using NLog;

namespace Util.DB
{
    public enum SqlConjunction
    {
        And,
        Or
    }
}
