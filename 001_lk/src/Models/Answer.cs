/*
 * Response envelope with an integer code, a status text and an untyped message object.
 */
namespace lk.Models
{
    public class Answer
    {
        public int code { get; set; }
        public string status { get; set; }
        public object message { get; set; }
    }
}
