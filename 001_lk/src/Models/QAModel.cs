/*
 * Groups question-and-answer pairs under a category string, where each QA item holds one question
 * and one answer.
 */
using System.Collections.Generic;

namespace lk.Models
{
    public class QAModel
    {
        public string Сategory { get; set; }
        public List<QA> QA { get; set; }
    }

    public class QA
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
