/*
 * Yes/no answer with a commentary and a list of order codes that starts empty.
 */
using System.Collections.Generic;

namespace lk.Models
{
    public class MissAns
    {
        public bool Answer;
        public string Commentary;
        public List<string> CodeOrders = new List<string>();
    }
}
