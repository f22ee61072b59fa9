using System.Collections.Generic;

namespace lk.Models
{
    /// <summary>
    /// Модель, описывающая страницу с отпуском
    /// </summary>
    public class VacationPageModel
    {
        public string Fio { get; set; } //ФИО						
        public string TabNum { get; set; } //ТАБЕЛЬНЫЙ НОМЕР
        public string Post { get; set; } //ДОЛЖНОСТЬ
        public string TypeOfDepartment { get; set; } //ТИП_ОТДЕЛЕНИЯ
        public string TypeOfOffice { get; set; } //ТИП_ОФИСА
        public string Code { get; set; } //КОД ГРУППИРОВКИ
        public string Department { get; set; } //ДОП_КОД_ПОДРАЗДЕЛЕНИЯ
        public string Office { get; set; } //НАИМЕНОВАНИЕ_ПОДРАЗДЕЛЕНИЯ
        public string VacationPeriod { get; set; } //ПЕРИОД_ЗАЯВКИ_ОТПУСК_С_ПО_ФАКТИЧЕСКИЙ
        /// <summary>
        /// This excludes planned vacation dates, so it can differ from RemainsCounts.
        /// </summary>
        public string VacationRemain { get; set; } //ОСТАТОК_ОТПУСКА_НА_ДАТЭ(НЕ_УЧИТЫВАЮТСЯ_ДАТЫ_ЗАПЛАНИРОВАННОГО_ОТПУСКА
        public List<VacationTypesModel> VacationTypesList { get; set; }

        /// <summary>
        /// These totals are strings. AllCounts minus UsedCounts is expected to give RemainsCounts,
        /// for example 28 - 10 = 18.
        /// </summary>
        public string AllCounts { get; set; } //Всего
        public string UsedCounts { get; set; } //Использованных
        public string RemainsCounts { get; set; } //Остаток
        /// <summary>
        /// Each Has flag decides whether its slot is used. When the flag is false, the matching
        /// Code, Name and list can be null.
        /// </summary>
        public bool HasFirstVacation { get; set; } //Есть ли первый тип отпусков
        public string CodeOfFirstVacation { get; set; } //КОД_ВИДА_ОТПУСКА
        public string NameOfFirstVacation { get; set; } //НАИМЕНОВАНИЕ
        public List<VacationListModel> FirstVacationList { get; set; } //Список отпусков
        /// <summary>
        /// The slots are independent, so the second can be filled while the first is empty.
        /// </summary>
        public bool HasSecondVacation { get; set; } //Есть ли второй тип отпусков
        public string CodeOfSecondVacation { get; set; } //КОД_ВИДА_ОТПУСКА
        public string NameOfSecondVacation { get; set; } //НАИМЕНОВАНИЕ
        public List<VacationListModel> SecondVacationList { get; set; } //Список отпусков
        /// <summary>
        /// A fourth vacation kind would need new properties, because the slots are fixed.
        /// </summary>
        public bool HasThirdVacation { get; set; } //Есть ли третий тип отпусков
        public string CodeOfThirdVacation { get; set; } //КОД_ВИДА_ОТПУСКА
        public string NameOfThirdVacation { get; set; } //НАИМЕНОВАНИЕ
        public List<VacationListModel> ThirdVacationList { get; set; } //Список отпусков
    }

    /// <summary>
    /// This is the summary of one vacation kind. Count, Used and Remain are text.
    /// </summary>
    public class VacationTypesModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Count { get; set; }
        public string Used { get; set; }
        public string Remain { get; set; }
    }
}
