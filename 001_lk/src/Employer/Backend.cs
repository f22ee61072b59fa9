using System.Linq;

namespace lk.Employer
{
    public static class Backend
    {
        /// <summary>
        /// Numeric values are fixed, so the enum can be stored or sent as an integer.
        /// </summary>
        public enum UserRole
        {
            Employee = 0,
            Boss = 1,
            Specialist = 2
        }


        /// <summary>
        /// Путь к webservice
        /// </summary>
        public static string WebServiceURL => string.Format("{0}/api/ER", Core.Glob.APP_PATH);


        

        /// <summary>
        /// Текущий пользователь
        /// </summary>
        /// <value>Текущий пользователь</value>
        public static Models.Employer.User Employee { get; set; }

        /// <summary>
        /// Возвращает главный таб. номер пользователя
        /// </summary>
        public static string TabNumber =>
            Employee?.TabNumber;

        /// <summary>
        /// Является ли текущий пользователь начальником?
        /// </summary>
        public static bool? IsBoss => 
            Employee == null ? null : Employee.Jobs.Where(x => x.IsBoss).ToArray().Length != 0;


        /// <summary>
        /// Возвращает логин пользователя
        /// </summary>
        /// <value>
        /// Логин пользователя, который сформирован из почты
        /// </value>
        public static string LoginFromEmail => Employee?.EMail.Split('@').First();
    }
}
