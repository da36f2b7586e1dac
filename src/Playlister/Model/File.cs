namespace Playlister.Model
{
    /// <summary>
    /// A song that could not be copied, and why
    /// </summary>
    public class File
    {
        /// <summary>
        /// Values are set only here; the private setters keep them fixed afterwards.
        /// </summary>
        public File(string path, string reason, string message)
        {
            Path = path;
            Reason = reason;
            Message = message;
        }

        public string Path { get; private set; }
        public string Reason { get; private set; }
        public string Message { get; private set; }
    }
}
