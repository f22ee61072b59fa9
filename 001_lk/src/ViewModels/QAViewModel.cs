using System.Collections.Generic;
using lk.Core;
using lk.Models;
using Newtonsoft.Json;

namespace lk.ViewModels
{
    /// <summary>The questions and answers of the help, from the FAQ file shipped with the app.</summary>
    public class QAViewModel
    {
        public IEnumerable<QAModel> FillData()
        {
            return JsonConvert.DeserializeObject<List<QAModel>>(Helper.GetFile("lk.Text.faq.json"));
        }
    }
}
