/*
 * Vacancy heading with a dictionary that maps string keys to string values.
 */
using System.Collections.Generic;

namespace lk.Models
{
    public class NewVacancies
    {
        public string VacHead { get; set; } 
        public Dictionary<string, string> VacDic { get; set; }
    }
}
