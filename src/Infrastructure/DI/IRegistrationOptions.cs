/*
 * Offers a NonLazy option on a dependency registration.
 */
namespace _Project.Develop.Runtime.Infrastructure.DI
{
    public interface IRegistrationOptions
    {
        void NonLazy();
    }
}
