namespace lk.Models
{
    /// <summary>
    /// This links an employee number to a stored password.
    /// </summary>
    class IndPass
    {
        /// <summary>
        /// ИД записи
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Табельный номер
        /// </summary>
        public string IdUser { get; set; }
        /// <summary>
        /// пароль
        /// </summary>
        public string UserPass { get; set; }
    }
}
