/*
 * Wraps a single password string in the pass property.
 */
namespace lk.Models
{
    public class PostPassModel
    {
        public string pass { get; set; }
    }
}
