/*
 * Vacancy item holding its text and a URL as strings.
 */
namespace lk.Models
{
    public class Vacancy
    {
        public string Text { get; set; }
        public string Url { get; set; }
    }
}
