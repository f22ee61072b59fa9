/*
 * Feedback message with a theme and text, up to two images as raw byte arrays, workplace and
 * organizational unit fields, and an acceptance flag.
 */
namespace lk.Models
{
    public class FeedBackMessage
    {
        public string Theme { get; set; }
        public string Text { get; set; }
        public byte[] Image1 { get; set; }
        public byte[] Image2 { get; set; }
        public string WorkPlace { get; set; }
        public string CurrentWorkPlace { get; set; }
        public bool Accept { get; set; }
        public string Works { get; set; }
        public string Department { get; set; }
        public string Sector { get; set; }
        public string Brigade { get; set; }

    }
}
