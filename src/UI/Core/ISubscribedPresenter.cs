/*
 * Combines the presenter, initialize and dispose contracts with explicit Subscribe and Unsubscribe
 * calls.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using System;

namespace _Project.Develop.Runtime.UI.Core
{
    public interface ISubscribedPresenter : IPresenter, IInitializable, IDisposable
    {
        void Subscribe();
        void Unsubscribe();
    }
}
