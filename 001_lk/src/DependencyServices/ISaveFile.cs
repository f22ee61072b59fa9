namespace lk.DependencyServices
{
    /// <summary>Saves downloaded files on the device.</summary>
    public interface ISaveFile
    {
        /// <summary>Saves the data; the full path, or "" on failure.</summary>
        string SaveFile(byte[] data, string name, string folder);
        /// <summary>The full path of a saved file, or "" when there is none.</summary>
        string ExistsFile(string name);
    }
}
