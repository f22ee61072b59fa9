/*
 * Describes a department's attendance view: summary counts kept as strings, the department name,
 * the current date and a collection of employees. Each Employee row stores every value as text,
 * including times, limits and an appearance flag. Summary rows carry their label in Profession
 * instead of holding a person's data.
 */
using System.Collections.ObjectModel;

namespace lk.Models
{
    public class ChiefCabModel
    {
        public string appearances { get; set; }     //явки
        public string notAppearances { get; set; }  //неявки
        public string ssch { get; set; }            //табельный учет
        public string sschOrAll { get; set; }       //Узач или ALL
        public string departmentName { get; set; }
        public string currentDate { get; set; }
        /// <summary>
        /// ObservableCollection raises change notifications, so lists bound to it update when
        /// employees are added or removed.
        /// </summary>
        public ObservableCollection<Employee> Employees { get; set; }
    }

    public class Employee
    {
        public string FIO { get; set; }
        public string Post { get; set; }
        public string Contacts { get; set; }
        public string TabNumber { get; set; }
        public string Code { get; set; }
        public string Time { get; set; }
        public string CommTimeFond { get; set; }
        public string Status { get; set; }
        public string VacationPeriod { get; set; }
        public string AllLimits { get; set; }
        public string IsAppearance { get; set; } //Является ли первый элемент явкой
        /// <summary>"Итого" or "ССЧ" on a summary row.</summary>
        public string Profession { get; set; }
    }
}
