using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Regions;

namespace Optimizer.Infrastructure
{
    /// <summary>
    /// Base of the view models: becomes its view's view model, notifies property changes and takes part in region
    /// navigation (the view is reused when navigated to again).
    /// </summary>
    public abstract class ViewModelBase : IViewModel, INotifyPropertyChanged, INavigationAware
    {
        protected readonly IApiService apiService;

        protected ViewModelBase(IView view, ILoggingService loggingService, IApiService apiService)
        {
            this.apiService = apiService;
            View = view;
            if (view != null)
            {
                view.ViewModel = this;
            }
        }

        public IView View { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
