/*
 * Employee profile made of strings: personnel number, e-mail, full name, birth date, phone, post,
 * division id and name, boss, SNILS, INN and a link.
 */
namespace lk.Models
{
    public class Person
    {
        public string PerNR { get; set; }
        public string EMail { get; set; }
        public string FIO { get; set; }
        public string Bdate { get; set; }
        private string manager;
        private string inn;
        private string snils;
        private string pernr;
        public string Phone { get; set; }
        public string PostName { get; set; }
        public string DivId { get; set; }
        public string DivName { get; set; }
        public string FioBoss { get; set; }
        public string SNILS { get; set; }
        public string INN { get; set; }
        public string Link { get; set; }
    }
}
