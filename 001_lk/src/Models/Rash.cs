using System.Collections.Generic;

namespace lk.Models
{
    /// <summary>
    /// This is the payslip data. All amounts are strings as received, so parse them before summing.
    /// </summary>
    public class Rash
    {
        public string Date { get; set; }        //Дата
        public string Fio { get; set; }         //Фио
        public string TabN { get; set; }        //Табельный
        public string Tarf { get; set; }        //Тариф
        public string Inash { get; set; }       //Начислено наших
        public string Iyder { get; set; }       //Всего начислено ЮДЦ_
        public string Kvd { get; set; }         //КВД
        public string BOLN { get; set; }        //БОЛН
        public string SRED { get; set; }        //СРЕД
        public string Otp { get; set; }         //ОТП
        public string STELLC { get; set; }      //СТЕЛЛЦ
        public string ORGEN { get; set; }       //ОРГЭН
        public string NAL_VY { get; set; }      //НАЛ_ВЫ
        public string NAL_VY_R { get; set; }    //НАЛ_ВЫ_Р

        /// <summary>
        /// These are public fields that start as empty lists, so they are not bindable but are
        /// never null unless replaced.
        /// </summary>
        public List<Tab3r> Nash = new List<Tab3r>(); //Начислено наших
        /// <summary>
        /// This holds the detail rows behind Iyder, while Nash holds the rows behind Inash.
        /// </summary>
        public List<Tab3r> Yder = new List<Tab3r>(); //Всего начислено ЮДЦ
    }

    public class Tab3r
    {
        public string Name { get; set; } //НАЗВАНИЕ_ПЛАТЕЖНОГО_ДОКУМЕНТА
        /// <summary>
        /// The count is text and must be parsed before any arithmetic.
        /// </summary>
        public string Count { get; set; } //КОЛ ВО ДНЕЙ
        public string Info { get; set; } //ГРАФИК РАБОТЫ
    }
}
