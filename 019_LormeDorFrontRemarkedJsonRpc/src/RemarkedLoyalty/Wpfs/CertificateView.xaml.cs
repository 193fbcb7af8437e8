/*
 * Hosts the certificate window: the constructor builds a CertificateViewModel for the given order,
 * sets it as the DataContext, and subscribes to its MinimizeWindow and NormalizeWindow events. The
 * view model can then move this window out of the way while it shows other dialogs, and restore it
 * afterwards.
 */
using System.Windows;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates.ViewAbstractions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs
{
    public partial class CertificateView : Window, IBaseView
    {
        public CertificateView(IViewManager viewManager, IOrder order, IOperationService operationService)
        {
            InitializeComponent();
            var viewModel = new CertificateViewModel(viewManager, order, operationService);
            DataContext = viewModel;
            viewModel.MinimizeWindow += OnMinimizeWindow;
            viewModel.NormalizeWindow += OnNormalizeWindow;
        }

        public void OnMinimizeWindow() => WindowState = WindowState.Minimized;

        public void OnNormalizeWindow() => WindowState = WindowState.Normal;
    }
}
