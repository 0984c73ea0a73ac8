namespace PrivoDor.Logging
{
    public enum Level
    {
        Error,
        Info,
        Debug
    }
}
