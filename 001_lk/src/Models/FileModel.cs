/*
 * Defines FileModel, a class with no members and an empty constructor.
 */
using Xamarin.Essentials;

namespace lk.Models
{
    public class FileModel
    {
        public FileModel()
        {

        }
    }
}
