/*
 * Creates popup presenters by pairing the view passed by the caller with services resolved from
 * the container on each call. Only the view comes from the caller. It only constructs presenters:
 * Initialize and Dispose on the result are the caller's to call.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Confirm;
using _Project.Develop.Runtime.UI.Settings;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Settings;

namespace _Project.Develop.Runtime.UI
{
    /// <summary>
    /// Builds the presenters of the popups that every scene can open.
    /// </summary>
    public class ProjectPresentersFactory
    {
        private readonly DIContainer _container;

        public ProjectPresentersFactory(DIContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The confirm popup needs only the coroutine performer and the common input besides its
        /// view.
        /// </summary>
        public ConfirmPopupPresenter CreateConfirmPopupPresenter(ConfirmPopupView view)
        {
            return new ConfirmPopupPresenter(
                _container.Resolve<ICoroutinesPerformer>(),
                view,
                _container.Resolve<ICommonInput>());
        }

        /// <summary>
        /// The arguments are resolved in the order of the presenter's constructor. Adding a
        /// constructor parameter means adding a Resolve here in the same position.
        /// </summary>
        public SettingsPopupPresenter CreateSettingsPopupPresenter(SettingsPopupView view)
        {
            return new SettingsPopupPresenter(
                _container.Resolve<ICoroutinesPerformer>(),
                view,
                _container.Resolve<SettingsService>(),
                _container.Resolve<ISaveLoadService>(),
                _container.Resolve<ITextLocalizer>(),
                _container.Resolve<ICommonInput>());
        }
    }
}
