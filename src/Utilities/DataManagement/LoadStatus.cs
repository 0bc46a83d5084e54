/*
 * Lists load outcomes: success, not found, invalid data, or failure.
 */
namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    public enum LoadStatus
    {
        Success,
        NotFound,
        InvalidData,
        Failed
    }
}
