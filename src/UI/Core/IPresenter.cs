using System;
using _Project.Develop.Runtime.Infrastructure.DI;

namespace _Project.Develop.Runtime.UI.Core
{
    /// <summary>
    /// A presenter is initialized once its view exists and disposed with it.
    /// </summary>
    public interface IPresenter : IInitializable, IDisposable
    {
    }
}
