namespace lk.DependencyServices
{
    /// <summary>Clears the cookies of the app's web views (on sign-out).</summary>
    public interface IClearCookiesInterface
    {
        void ClearAllCookies();
    }
}
