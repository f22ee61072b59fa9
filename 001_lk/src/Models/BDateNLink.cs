/*
 * Pairs a birthday and an avatar link, both kept as plain strings.
 */
namespace lk.Models
{
    class BDateNLink
    {
        public string BirthDay { get; set; }
        public string LinkAvatar { get; set;}
    }
}
