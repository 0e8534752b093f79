/*
 * View model of the individual programming list page; it holds the service factory of the session
 * the page was opened in.
 */
using BeldaRen.Factory;
using BeldaRen.ViewModels;

namespace BeldaRen.View.BS6.LiveParameter
{
    public class IndividualProgrammingListViewModel : BaseViewModel
    {
        private readonly IServiceFactory serviceFactory;

        public IndividualProgrammingListViewModel(IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;
        }
    }
}
