namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    /// <summary>
    /// Data is set only when Status is Success.
    /// </summary>
    public readonly struct LoadResult<TData>
    {
        public LoadResult(LoadStatus status, TData data = default)
        {
            Status = status;
            Data = data;
        }

        public LoadStatus Status { get; }
        public TData Data { get; }
    }
}
