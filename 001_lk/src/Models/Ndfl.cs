using System.Collections.Generic;

namespace lk.Models
{
    /// <summary>
    /// This holds the annual income tax statement data. Every value, amounts included, is a string
    /// and must be parsed before any arithmetic.
    /// </summary>
    public class Ndfl
    {
        /// <summary>
        /// These are public fields, so the names must match the keys of the incoming data exactly,
        /// including case.
        /// </summary>
        public string PERNR;    //Номер записи				var PERNR
        public string NACHN;    //Табельный номер налогоплательщика (фамилия)		var NACHN
        public string VORNA;    //Налогоплательщик: Имя		var VORNA
        public string MIDNM;    //Отчество налогоплательщика		var MIDNM
        public string C_YEAR;   //Отчетный год		var period
        /// <summary>
        /// This is text, so "0" and an empty value are not treated as the same thing here.
        /// </summary>
        public string C_NOMER;  //Признак (номер) корректирующего отчета		var option2
        public string PRIZN;    //Статус налогоплательщика		var PRIZN
        public string IMNS;     //Статус ИМНС		var IMNS
        public string INNKPP;   //Налоговый номер/КПП		var INNKPP
        public string INN;      //ИНН налогоплательщика		var INN
        public string KPP;      //КПП налогоплательщика		var KPP
        public string OKATO;    //Код по ОКАТО		var OKATO
        public string OKTMO;    //Код по ОКТМО		var OKTMO
        /// <summary>
        /// The phone number comes in three forms: code, local part and full number. Keep them
        /// consistent if one is changed.
        /// </summary>
        public string C_TELEFON;    //Код телефонного абонента		var kod
        public string PHONE_REGION; //Номер телефона (внутренний номер абонента)		var phone
        public string PHONE;    //Телефон (полный номер)			var PHONE
        public string NAMEORG;  //Наименование налогового агента		var YTAXAG
        public string INNDC;    //ИНН налогового агента				var INN_TA
        public string FIO;      //ФИО налогоплательщика			var FIO_1
        public string RESST;    //Признак гражданства рос.фед.		var RESST
        public string GENDER;   //Пол физического лица		var GENDER
        public string BTDAY;    //Дата рождения		var BTDAY
        public string NATIO;    //Страна – код	var NATIO
        public string IDNDC;    //Код типа документа, удостоверяющего личность			var IDNKD
        public string SERNU;    //Серия и номер документа		var SERNU
        public string INDEX_209;    //Почтовый индекс		var INDEX_209
        public string REGIOK_209;   //Код субъекта РФ		var REGIOK_209
        public string RAION_209;    //Район		var RAION_209
        public string GOROD_209;    //Город			var GOROD_209
        public string NASPUN_209;   //Населенный пункт (село, поселок)		var NASPUN_209
        public string ULICA_209;    //Улица (проспект, переулок)		var ULICA_209
        public string DOM_209;  //Номер дома (владения)		var DOM_209
        public string KORPUS_209;   //Номер корпуса (строения)			var KORPUS_209
        public string KVARTI_209;   //Номер квартиры	var KVARTI_209
        /// <summary>
        /// The expected values are "1" or "2" as text. Other values pass through unchecked.
        /// </summary>
        public string ADRKEY_210;   //Код состояния постоянное проживание 1, временное 2	var ADRKEY_210
        public string ADR_210_1;    //Адрес места жительства				var KOD_N
        public string ADR_210_2;    //Адрес места жительства				var KOD_G
        public string ADR_210;  //Адрес места жительства					var KOD_VR
        public string UVED_NOMER;   //Номер подтверждения	var UVED_NOMER
        public string UVED_DATE;    //Дата подтверждения	var UVED_DATE
        public string UVED_IFNS;    //Код НО, подтвердивший право на применение ставки 13%		var UVED_IFNS
        public string STD_PRIV_T;   //Код вычета по ст. 218		var STD_PRIV_T
        public string HAB_PRIV_T;   //Последняя дата установления		var HAB_PRIV_T
        /// <summary>
        /// The sums are decimal text. Parse them with a fixed culture, because the device locale
        /// may use a comma.
        /// </summary>
        public string S_13SDOXOB;   //Общая сумма дохода за год, облагаемого по ставке 13%				var BUDGET_  
        public string ND1_351_13;   //в т.ч. авторское вознаграждение		var ND1_351_13
        public string ND1_601_01;   //Сумма исчисленного налога, все (13%)		var ND1_601_01
        public string ND1_601_02;   //в т.ч. НК с доходов в виде авторского возн.		var ND1_601_02
        public string S_TAX_TRANSF; //Сумма переведенного в прошлом году в текущий год налога с приданых	var summa_tax
        public string ND1_601_06;   //Сумма налога з\п, ставка 13% 			var ND1_601_06
        public string ND1_601_07;   //Сумма налога в отношении доходов в виде авторского возн.		var ND1_601_07
        public string ND1_601_17;   //Сумма облагаемого по ставке 13% дохода от продажи имущества		var ND1_601_17
        public string ND1_354_13;   //в т.ч. от продажи имущества		var ND1_354_13
        public string ND1_355_13;   //Сумма вычетов от продажи имущества		var ND1_355_13
        public string ND1_361_13;   //Сумма налога с дохода от продажи имущества		var ND1_361_13
        public string ADVNCPAYMT;   //Код нарушения при перечислении аванса		var ADVNCPAYMT
        public string C_BUH;    //Телефон бухгалтера				var kod_b
        public string C_FIOBUH;     //ФИО бухгалтера		var FIOBUH
        public string N_DSOST;  //Дата составления	var DATE_OPER
        /// <summary>
        /// The rate is text. The thirteen percent in the labels is not enforced by this field.
        /// </summary>
        public string TAX_RATE;     //Ставка		var ST
        public string REPDOC;   //Код документа (1 - расчет, 3 - корректировка расчета)		var doc_code
        public string TAXAG;    //Наименование налогового агента		var YTAXAG
        public string INNFG;    //ИНН налогового агента		var INNUL
        public string CORRNO;   //Номер корректировки		var NOMK
        /// <summary>
        /// LOOPKEYUP points to the LOOPKEY of the parent record, and together they link the
        /// document rows.
        /// </summary>
        public string LOOPKEY;  //Ключ записи документов в базе	var LOOPKEY
        public string LOOPKEYUP;    //Ключ верхней записи документа	var LOOPKEYUP
        /// <summary>
        /// Each of the four code fields is paired with its matching amount field by the numeric
        /// suffix. For example, KSTV_35 goes with SSTV_35.
        /// </summary>
        public string KSTV_35;  //Налоговый вычет, код	var KSTV_35
        public string SSTV_35;  //Налоговый вычет, сумма, руб	var SSTV_35
        public string KSTV_36;  //Налоговый вычет, код	var KSTV_36
        public string SSTV_36;  //Налоговый вычет, сумма, руб	var SSTV_36
        public string KSTV_37;  //Налоговый вычет, код	var KSTV_37
        public string SSTV_37;  //Налоговый вычет, сумма, руб	var SSTV_37
        public string KSTV_38;  //Налоговый вычет, код	var KSTV_38
        public string SSTV_38;  //Налоговый вычет, сумма, руб	var SSTV_38

        // Декларация о доходах физ. лица
        public List<string> OMD_21 = new List<string>();  //Код дохода
        public List<string> OMD_22 = new List<string>();  //Код дохода
        public List<string> OKD_21 = new List<string>();  //Сумма полученного дохода
        public List<string> OKD_22 = new List<string>();  //Сумма полученного дохода
        public List<string> OSD_21 = new List<string>();  //Сумма вычетов, уменьшающих налоговую базу
        public List<string> OSD_22 = new List<string>();  //Сумма вычетов, уменьшающих налоговую базу
        public List<string> OKV_21 = new List<string>();  //Налоговая база, код ставки 13%
        public List<string> OKV_22 = new List<string>();  //Налоговая база, код ставки 13%
        public List<string> OSV_21 = new List<string>();  //Сумма исчисленного налога, ставка 13%
        public List<string> OSV_22 = new List<string>();  //Сумма исчисленного налога, ставка 13%
    }
}
