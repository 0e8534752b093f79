/*
 * View model of the live-parameter list page. The page keeps the parameter lists itself; the view
 * model holds the service factory of the session the page was opened in.
 */
using BeldaRen.Factory;
using BeldaRen.ViewModels;

namespace BeldaRen.View.BS6.LiveParameter
{
    public class ParameterListViewModel : BaseViewModel
    {
        private readonly IServiceFactory serviceFactory;

        public ParameterListViewModel()
        {
        }

        public ParameterListViewModel(IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;
        }
    }
}
