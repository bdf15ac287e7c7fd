namespace Ageing
{
    /// <summary>
    /// This library's own messages, set in gcErrormessage or written to the error log.
    /// </summary>
    internal static class Sentence
    {
        internal const string NoConnection = "The database connection is not open. Unable to create the files.";
        internal const string PlatformTargetMismatch = "Please run the program as a 64-bit process on a 64-bit operating system.";
        internal const string NoRecord = "No clients found for the given firms.";
        internal const string FileGenerated = "Files generated successfully.";
        internal const string NoFile = "Files not generated.";
    }
}
