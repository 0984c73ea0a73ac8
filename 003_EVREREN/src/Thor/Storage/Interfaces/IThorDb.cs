namespace Thor.Storage.Interfaces
{
    using System;

    /// <summary>
    /// A database context owned by the caller, who must dispose it.
    /// </summary>
    public interface IThorDb : IThorDbWithoutDispose, IDisposable
    {
    }
}
