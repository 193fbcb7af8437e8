/*
 * View model for a dialog where the user picks gift dishes from a certificate. The constructor
 * copies the certificate's dishes, decides between single and multi selection, and sets the title.
 * In single mode, OK with more than one selection shows an error popup and keeps the dialog open.
 * Otherwise, it removes order items linked to unselected gifts and adds one unit of each selected
 * gift that has no order item yet. Each gift keeps the id of its order item so later runs can
 * match them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates.ViewAbstractions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates
{
    public class GiftedProductViewModel : IBaseViewModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action MinimizeWindow;
        public event Action NormalizeWindow;

        private readonly bool _allowDishMultiSelect;
        private readonly IViewManager _viewManager;
        private readonly IOperationService _operationService;
        private IOrder _order;
        private readonly string _giftedProductsTitle;

        private ObservableCollection<GiftedProductItem> _giftedProductItems;
        public ObservableCollection<GiftedProductItem> GiftedProductItems
        {
            get => _giftedProductItems;

            set
            {
                if (_giftedProductItems != value)
                {
                    _giftedProductItems = value;
                    OnPropertyChanged(nameof(GiftedProductItems));
                }
            }
        }
        public string GiftedProductsTitle
        {
            get => _giftedProductsTitle;

            // The setter raises a change notice only; the title comes from the value fixed in the
            // constructor.
            set => OnPropertyChanged(nameof(GiftedProductsTitle));
        }

        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public GiftedProductViewModel(CertificateModel selectedCertificate, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            OkCommand = new RelayCommand(ExecuteOk, CanExecuteOk);
            CancelCommand = new RelayCommand(ExecuteCancel, CanExecuteCancel);

            GiftedProductItems = new ObservableCollection<GiftedProductItem>(selectedCertificate.Dishes);
            _allowDishMultiSelect = selectedCertificate.AllowDishMultiSelect;
            // The title tells the user whether one dish or several may be chosen.
            _giftedProductsTitle = _allowDishMultiSelect ? "Выберите несколько блюд" : "Выберите одно блюдо";
            _viewManager = viewManager;
            _operationService = operationService;
            _order = order;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void ExecuteOk(object obj)
        {
            try
            {
                if (!_allowDishMultiSelect)
                {
                    var selectedGiftedProductItems = GiftedProductItems.Count(p => p.IsSelected);
                    // For example, two dishes selected in single mode gives a count of 2, so the
                    // error popup is shown and the window is not closed.
                    if (selectedGiftedProductItems > 1)
                    {
                        // Minimized so the error popup appears above the dialog; finally restores
                        // the window on every path, including this early return.
                        MinimizeWindow?.Invoke();
                        _viewManager.ShowErrorPopup("Настройки данного сертификата запрещают выбор более одного подарочного блюда! Выберите только одно блюдо!");
                        return;
                    }
                }

                UpdateGiftedProduct();
                (obj as Window)?.Close();
            }
            catch (Exception ex)
            {
                // When the update fails, the error is logged and the dialog stays open.
                PluginContext.Log.Error("Got exception in ExecuteOk", ex);
            }
            finally
            {
                NormalizeWindow?.Invoke();
            }
        }

        bool CanExecuteOk(object parameter)
        {
            return true;
        }

        void ExecuteCancel(object obj)
        {
            (obj as Window)?.Close();
        }

        bool CanExecuteCancel(object parameter)
        {
            return true;
        }

        void UpdateGiftedProduct()
        {
            try
            {
                var editSession = _operationService.CreateEditSession();

                var nonDeletedOrderItems = _order.Items.Where(i => !i.Deleted);
                // Picks live order items whose id is stored on a gift the user has unselected.
                var giftedOrderItems = nonDeletedOrderItems.Where(i => _giftedProductItems.Where(g => !g.IsSelected).Any(g => g.OrderProductItemId.HasValue && g.OrderProductItemId.Value.Equals(i.Id))).ToList();
                
                if (giftedOrderItems.Any())
                {
                    giftedOrderItems.ForEach(orderItem =>
                    {
                        // The order is re-read before each deletion so the session deletes from
                        // the current order.
                        _order = PluginContext.Operations.GetOrderById(_order.Id);
                        editSession.DeleteOrderItem(_order, orderItem);
                    });
                }

                // Changes are submitted only if something was deleted, so selecting gifts alone
                // creates no empty submit.
                if (editSession.HasChanges)
                {
                    _order = PluginContext.Operations.GetOrderById(_order.Id);
                    _operationService.SubmitChanges(editSession, LoyaltyProvider.Credentials);
                }
                
                _order = PluginContext.Operations.GetOrderById(_order.Id);
                // nonDeletedOrderItems is still a deferred query over the item list read before
                // the deletions. That is enough here because it tests only selected gifts, and
                // only unselected ones were deleted.
                var productIdsToRemove = _giftedProductItems.Where(g => g.IsSelected).Where(g => !nonDeletedOrderItems.Any(i => g.OrderProductItemId.HasValue && g.OrderProductItemId.Value.Equals(i.Id)));

                var giftsToAdd = productIdsToRemove.ToList();
                if (giftsToAdd.Any())
                {
                    giftsToAdd.ForEach(giftedProduct =>
                    {
                        // Adds one unit of the product to the order's first guest. An order with
                        // no guests throws here, after the deletions were already submitted.
                        var newProductItem = _operationService.AddOrderProductItem(1, PluginContext.Operations.GetProductById(giftedProduct.ProductId), _order,
                            _order.Guests.First(), null, LoyaltyProvider.Credentials, OrderItemCourse.Unspecified, 0);
                        // Stores the new item id so a later run can find and remove this item if
                        // the gift is unselected.
                        giftedProduct.OrderProductItemId = newProductItem.Id;
                        _order = PluginContext.Operations.GetOrderById(_order.Id);
                    });
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in UpdateGiftedProduct", ex);
                throw;
            }
        }
    }
}
