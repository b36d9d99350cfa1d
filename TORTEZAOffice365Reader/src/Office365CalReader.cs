/*
 * Declares a class with no members, so it holds no state or behaviour.
 */
namespace TORTEZA.Office365Reader
{
    class Office365CalReader
    {
    }
}
