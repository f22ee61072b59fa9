/*
 * Order record with number, status and boss, held as public string fields.
 */
namespace lk.Models
{
    public class MOrderModel
    {
        public string NUM;
        public string Status;
        public string Boss;
    }
}
