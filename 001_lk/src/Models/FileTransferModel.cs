namespace lk.Models
{
    /// <summary>
    /// This is one downloaded file together with the checksum used to verify it.
    /// </summary>
    class FileTransferModel
    {
        public string status { get; set; }          //статус запроса
        public string fileName { get; set; }        //имя файла
        /// <summary>
        /// Compare the checksum against these bytes before writing the file.
        /// </summary>
        public byte[] byteArray { get; set; }       //массив файла
        /// <summary>
        /// The checksum is compared as text, so its format must match on both ends.
        /// </summary>
        public string checkSum { get; set; }        //контрольная сумма

    }
}
