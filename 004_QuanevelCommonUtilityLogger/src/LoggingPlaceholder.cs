/*
 * Declares an empty public class with no members.
 */
namespace Quanevel.Common.Utility.Logger
{
    public class LoggingPlaceholder
    {
    }
}
