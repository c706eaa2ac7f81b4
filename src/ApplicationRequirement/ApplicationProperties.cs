/*
 * Declares an empty class with no members.
 */
namespace Dorlavik.ApplicationRequirement
{
    public class ApplicationProperties
    {
    }
}
