/*
 * Request status plus a list of entries that each hold a file name, a checksum and a URL.
 */
using System.Collections.Generic;

namespace lk.Models
{
    public class FileTransNamesModel
    {
        public string status { get; set; }          //статус запроса
        public List<FileTransNameModel> fileData { get; set; }
    }
}
