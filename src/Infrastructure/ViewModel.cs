/*
 * Base of the view models: a ReactiveObject whose navigating, navigated and appearing hooks do
 * nothing unless a subclass overrides them.
 */
using Prism.AppModel;
using Prism.Navigation;
using ReactiveUI;

namespace MotorNet.Infrastructure
{
	public abstract class ViewModel : ReactiveObject, INavigatingAware, IPageLifecycleAware
	{
		public virtual void OnNavigatingTo(INavigationParameters parameters)
		{
		}

		public virtual void OnNavigatedTo(INavigationParameters parameters)
		{
		}

		public virtual void OnAppearing()
		{
		}
	}
}
