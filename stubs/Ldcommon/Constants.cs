// Part of the Ldcommon stand-in (see ldclasslibrary.cs): the message texts that the calling
// program's methods put together into gcErrormessage.
namespace Ldcommon
{
    public static class Functionconstants
    {
        public const string COMMONMSG_000 = "Message: ";
        public const string COMMONMSG_001 = ". Please try again.";
        public const string COMMONMSG_010 = "Method: ";
        public const string COMMONMSG_021 = "Error: ";
        public const string COMMONMSG_501 = " does not exist.";
        public const string EXCEPTIONMSG = "Exception";
    }

    public static class Validationconstants
    {
        public const string COMMONMSG_205 = "Please run the program as a 64-bit process";
        public const string COMMONMSG_256 = "Record saved successfully.";
        public const string CONNECTIONCLOSED = "The database connection is closed";
    }
}
