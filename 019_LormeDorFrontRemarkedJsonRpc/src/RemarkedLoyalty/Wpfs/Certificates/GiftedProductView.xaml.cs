/*
 * Hosts the gifted-dish selection window for one certificate. The constructor builds a
 * GiftedProductViewModel from the certificate, view manager, operation service and order, sets it
 * as the DataContext, and minimizes or restores this window when that view model raises
 * MinimizeWindow or NormalizeWindow.
 */
using System.Windows;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates.ViewAbstractions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates
{
    public partial class GiftedProductView : Window, IBaseView
    {
        public GiftedProductView(CertificateModel selectedCertificate, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            InitializeComponent();
            var viewModel = new GiftedProductViewModel(selectedCertificate, viewManager, operationService, order);
            DataContext = viewModel;
            viewModel.MinimizeWindow += OnMinimizeWindow;
            viewModel.NormalizeWindow += OnNormalizeWindow;
        }

        public void OnMinimizeWindow() => WindowState = WindowState.Minimized;

        public void OnNormalizeWindow() => WindowState = WindowState.Normal;
    }
}
