/*
 * Shows one level of a troubleshooting tree as a list, and a tap on a step pushes another instance
 * of this page for the steps below it. Each deeper page gets the same scheduler, products, user
 * and images list.
 */
using System.Collections.Generic;
using BeldaRen.Factory;
using BeldaRen.Model.ServerModels;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.GdAuthor
{
    /// <summary>
    /// One level of a troubleshooting tree: its steps, each opening the steps below it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreeSurveyPage : BasePage
    {
        private readonly IActivityScheduler activityScheduler;
        private readonly List<GdImage> gd_image;

        public TreeSurveyPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user, List<GdImage> gd_image, List<TreeClass> tree_list, string Description, string Code) :
            base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            this.gd_image = gd_image;
            // Deeper pages are given this Title as their Code, so the fault code stays as the
            // title at every level while the description becomes the tapped step's name.
            Title = txtTitle.Text = Code;
            txtDescription.Text = Description;
            list.ItemsSource = tree_list;
        }

        private void Gd_Clicked(object sender, System.EventArgs e)
        {
            var tree = (TreeClass)((Button)sender).BindingContext;
            // A step whose TreeList is null or empty does nothing when tapped, so leaf steps end
            // the navigation.
            if (tree != null && tree.TreeList != null && tree.TreeList.Count > 0)
                Navigation.PushAsync(new TreeSurveyPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user, gd_image, tree.TreeList, tree.TreeName, Title));
        }

        private void BackClicked(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
