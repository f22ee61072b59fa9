/*
 * Carries an old and a new password as a pair of strings.
 */
namespace lk.Models
{
    class ChangePass
    {
        public string OldPass { get; set; }
        public string NewPass { get; set; }
    }
}
