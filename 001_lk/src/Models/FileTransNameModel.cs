namespace lk.Models
{
    /// <summary>
    /// This describes a file by URL and checksum instead of carrying its bytes.
    /// </summary>
    public class FileTransNameModel
    {
        public string fileName { get; set; }        //имя файла
        public string checkSum { get; set; }        //контрольная сумма
        /// <summary>
        /// The file is fetched from this link, then compared with checkSum.
        /// </summary>
        public string fileUrl { get; set; }        //ссылка на файл
    }
}
