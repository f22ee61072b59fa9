/*
 * Declares a cache contract that stores, removes and retrieves Android typefaces by string key.
 */
using Android.Graphics;

namespace lk.Droid
{
    public interface ITypefaceCache
    {
        void StoreTypeface(string key, Typeface typeface);
        void RemoveTypeface(string key);
        Typeface RetrieveTypeface(string key);
    }
}
