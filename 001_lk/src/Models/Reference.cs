/*
 * Defines Reference, an internal class with no members.
 */
namespace lk.Models
{
    class Reference
    {
    }
}
