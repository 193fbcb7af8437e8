/*
 * One dish that a certificate can grant. It tracks whether the dish is chosen and optionally which
 * order item it is tied to. The constructor resolves Name from the product catalog, and IsSelected
 * notifies bindings so the dish list can show its check state.
 */
using System;
using System.ComponentModel;
using Resto.Front.Api;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates
{
    public class GiftedProductItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public GiftedProductItem(bool isSelected, Guid productId, Guid? orderProductItemId)
        {
            _isSelected = isSelected;

            ProductId = productId;
            OrderProductItemId = orderProductItemId;
            // Name stays null when no product with that Id is found.
            Name = PluginContext.Operations.GetProductById(productId)?.Name;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Raises PropertyChanged only when the value actually changes, so setting the same
                // value again does nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public string Name { get; set; }

        public Guid ProductId { get; set; }

        public Guid? OrderProductItemId { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
