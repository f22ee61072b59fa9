/*
 * Holds a login and password pair as plain strings.
 */
namespace lk.Models
{
    public class EvvilinPortalLogPass
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
