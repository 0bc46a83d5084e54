using System;

namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    /// <summary>
    /// Error holds what stopped a failed save.
    /// </summary>
    public readonly struct SaveResult
    {
        public SaveResult(Exception error = null)
        {
            Error = error;
        }

        public bool IsSuccess => Error == null;
        public Exception Error { get; }
    }
}
