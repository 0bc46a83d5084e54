/*
 * Declares a parameterless Initialize method for setup.
 */
namespace _Project.Develop.Runtime.Infrastructure.DI
{
    public interface IInitializable
    {
        void Initialize();
    }
}
