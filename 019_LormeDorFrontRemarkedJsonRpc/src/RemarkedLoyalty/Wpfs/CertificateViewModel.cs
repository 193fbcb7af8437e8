/*
 * Manages the certificates attached to an order. It loads them from the order's "CertificateData"
 * external data as JSON, and lets the user add a certificate by barcode or typed number, which is
 * looked up through ApiClient. The user can also remove a certificate after confirming, or pick
 * gifted dishes in a GiftedProductView. After each change, the whole list is serialized back under
 * the same key. Adding and removing also rerun LoyaltyProvider.CheckLoyaltyResponse for the
 * order's guest. Around each popup or dialog it raises MinimizeWindow first and NormalizeWindow
 * afterwards, and the hosting window follows those events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates.ViewAbstractions;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs
{
    public class CertificateViewModel : INotifyPropertyChanged, IBaseViewModel
    {
        private readonly IViewManager _viewManager;
        private readonly IOperationService _operationService;
        /// <summary>
        /// Read once in the constructor and passed to every loyalty recheck after an add or a
        /// delete.
        /// </summary>
        private readonly int _guestId;

        /// <summary>
        /// Not readonly, because WriteCertificateExternalDataToOrder replaces it with a copy
        /// fetched again by Id before each write.
        /// </summary>
        private IOrder _order;

        private ObservableCollection<CertificateModel> _certificates;

        private CertificateModel _selectedCertificate;
        /// <summary>
        /// Holds the most recently opened dish dialog and is replaced each time one is shown.
        /// </summary>
        private GiftedProductView _giftedProductView;

        public CertificateViewModel(IViewManager viewManager, IOrder order, IOperationService operationService)
        {
            _viewManager = viewManager;
            _order = order;
            _operationService = operationService;
            _guestId = LoyaltyHelper.GetGuestIdFromOrder(_order);

            // Starts from the saved JSON list, or from an empty list when the order has no
            // "CertificateData" yet.
            Certificates = new ObservableCollection<CertificateModel>(GetCertificatesFromOrder());
            // Delete's CanExecute depends only on whether the list has items, so it is refreshed
            // on every add and removal.
            Certificates.CollectionChanged += Certificates_CollectionChanged;

            AddCertificateCommand = new RelayCommand(AddCertificate);
            // Delete is enabled whenever at least one certificate exists; Edit also needs a
            // selected certificate that has dishes.
            DeleteCertificateCommand = new RelayCommand(DeleteCertificate, CanExecuteDelete);
            EditCertificateCommand = new RelayCommand(EditCertificate, CanExecuteEdit);
            CloseWindowCommand = new RelayCommand(CloseWindow);
        }

        public ICommand AddCertificateCommand { get; }

        public ICommand DeleteCertificateCommand { get; }

        public ICommand EditCertificateCommand { get; }

        public ICommand CloseWindowCommand { get; }

        public ObservableCollection<CertificateModel> Certificates
        {
            get => _certificates;
            set
            {
                _certificates = value;
                OnPropertyChanged();
            }
        }
        
        public CertificateModel SelectedCertificate
        {
            get => _selectedCertificate;
            set
            {
                // Both commands read SelectedCertificate in their checks or actions, so each
                // selection change refreshes them.
                _selectedCertificate = value;
                OnPropertyChanged();
                ((RelayCommand)DeleteCertificateCommand).RaiseCanExecuteChanged();
                ((RelayCommand)EditCertificateCommand).RaiseCanExecuteChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action MinimizeWindow;

        public event Action NormalizeWindow;

        private void Certificates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ((RelayCommand)DeleteCertificateCommand).RaiseCanExecuteChanged();
        }

        private void AddCertificate(object obj)
        {
            try
            {
                MinimizeWindow?.Invoke();

                // The result may be a scanned barcode or a typed string; any other result type
                // makes the switch return, and the finally block still restores the window.
                var inputResult = _viewManager.ShowExtendedKeyboardDialog("RemarkedPlugin", "",
                    true, int.MaxValue, false, false, false, true, null);

                string certificateId;

                switch (inputResult)
                {
                    case BarcodeInputDialogResult barcodeInputResult:
                        certificateId = barcodeInputResult.Barcode;
                        break;
                    case StringInputDialogResult stringInputDialogResult:
                        certificateId = stringInputDialogResult.Result;
                        break;
                    default: return;
                }

                // Compares the entered text with each stored Id's string form, ignoring case. For
                // example, entering "123" while a certificate with Id 123 is attached shows the
                // error and adds nothing.
                if (_certificates.Any(c => string.Equals(c.Id.ToString(), certificateId, StringComparison.InvariantCultureIgnoreCase)))
                {
                    _viewManager.ShowErrorPopup($"Невозможно добавить сертификат {certificateId}, сертификат с данным номером уже добавлен к заказу!", null);
                    return;
                }

                var getCertificateRequest =  new GetCertificateRequest(certificateId);

                // Blocks on Result until the server answers. A failure arrives wrapped in an
                // AggregateException and is handled by the catch below.
                var getCertificateResponse = ApiClient.Instance.PostRequestAsync<GetCertificateRequest, GetCertificateResponse>(getCertificateRequest, postfix: "loyalty/certificate/get", context: nameof(AddCertificate)).Result;

                HandleAddedCertificate(getCertificateResponse, certificateId);

                // Runs even when HandleAddedCertificate refused a zero-balance certificate,
                // because that path returns normally instead of throwing.
                LoyaltyProvider.CheckLoyaltyResponse(LoyaltyHelper.GetDiscountsAndGiftsInfo(_order, _guestId), _operationService, _order);
            }
            catch (Exception exception)
            {
                HandleExceptionHelper.Handle(exception, nameof(AddCertificate), _viewManager);
            }
            finally
            {
                // Runs on every path, including the early returns after a dialog result that is
                // neither barcode nor string, or after a duplicate.
                NormalizeWindow?.Invoke();
            }
        }

        private void DeleteCertificate(object obj)
        {
            try
            {
                // Returns before minimizing, but the finally block still raises NormalizeWindow.
                if (SelectedCertificate == null) return;

                MinimizeWindow?.Invoke();

                if (!_viewManager.ShowYesNoPopup("Удаление сертификата",
                    $"Вы действительно хотите удалить сертификат {SelectedCertificate} из заказа?", null, null))
                {
                    return;
                }

                // Remove matches through the overridden Equals, so the certificate with the same
                // Id is removed.
                Certificates.Remove(SelectedCertificate);

                WriteCertificateExternalDataToOrder();

                PluginContext.Operations.AddNotificationMessage("Сертификат был успешно удален из заказа!",
                    "RemarkedPlugin");

                LoyaltyProvider.CheckLoyaltyResponse(LoyaltyHelper.GetDiscountsAndGiftsInfo(_order, _guestId),
                    _operationService, _order);
            }
            catch (Exception exception)
            {
                // Failures here get a generic error message plus a log entry, not the
                // HandleExceptionHelper path used when adding.
                PluginContext.Operations.AddErrorMessage("Непредвиденная ошибка при удалении сертификата!", "RemarkedPlugin");
                PluginContext.Log.Error("Got exception in DeleteCertificate", exception);
            }
            finally
            {
                NormalizeWindow?.Invoke();
            }
        }

        private bool CanExecuteDelete(object obj)
        {
            return Certificates.Any();
        }

        private void EditCertificate(object obj)
        {
            if (SelectedCertificate != null)
            {
                ShowGiftedProductView(SelectedCertificate);
            }
        }

        /// <summary>
        /// Money certificates keep the default empty Dishes list, so only dish certificates can be
        /// edited.
        /// </summary>
        private bool CanExecuteEdit(object obj)
        {
            return Certificates.Any() 
                   && SelectedCertificate != null 
                   && SelectedCertificate.Dishes.Any();
        }

        private void CloseWindow(object obj)
        {
            // Expects the command parameter to be the window itself; with any other parameter
            // nothing happens.
            if (!(obj is Window window))
                return;

            window.Close();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private IEnumerable<CertificateModel> GetCertificatesFromOrder()
        {
            // A null or empty value yields an empty sequence, so an order without certificates
            // opens with an empty list.
            var certificateDataJson = _order.TryGetOrderExternalDataByKey("CertificateData");
            if (!string.IsNullOrEmpty(certificateDataJson))
            {
                return JsonConvert.DeserializeObject<List<CertificateModel>>(certificateDataJson);
            }

            return Enumerable.Empty<CertificateModel>();
        }

        private void HandleAddedCertificate(GetCertificateResponse getCertificateResponse,string inputCertificateId)
        {
            switch (getCertificateResponse.CertificateType)
            {
                case CertificateType.Money:
                    // Equals(0) on an int? is true only for a value of exactly 0, so a null
                    // nominal passes this check and the certificate is still added.
                    if (getCertificateResponse.Nominal.Equals(0))
                    {
                        _viewManager.ShowErrorPopup($"Невозможно использовать сертификат {getCertificateResponse.Title}, текущий баланс сертификата равен 0!", default);
                        return;
                    }

                    Certificates.Add(new CertificateModel(getCertificateResponse.Id, getCertificateResponse.Nominal, getCertificateResponse.Title));
                    
                    WriteCertificateExternalDataToOrder();

                    _viewManager.ShowOkPopup("Remarked Loyalty", $"Сертификат: {inputCertificateId} успешно применен!{Environment.NewLine}Сумма депозита {getCertificateResponse.Nominal}р.", null);
                    break;
                case CertificateType.Dish:
                    // Each offered dish starts unselected and has no linked order item; its
                    // display name is looked up inside the GiftedProductItem constructor.
                    var certificateModel =new CertificateModel(getCertificateResponse.Id, getCertificateResponse.Title,
                        getCertificateResponse.DishMultiselect,
                        getCertificateResponse.Dishes.Select(d => new GiftedProductItem(false, d.DishId, null)).ToList());

                    Certificates.Add(certificateModel);

                    WriteCertificateExternalDataToOrder();

                    _viewManager.ShowOkPopup("Remarked Loyalty", $"Сертификат: {inputCertificateId} успешно применен!", null);
                    // A newly added dish certificate goes straight into dish selection.
                    ShowGiftedProductView(certificateModel);
                    break;
                default:
                    // Any other certificate type throws; AddCertificate's catch reports it through
                    // HandleExceptionHelper.
                    throw new ArgumentOutOfRangeException(nameof(CertificateType), "Unsupported certificate type");
            }
        }

        private void ShowGiftedProductView(CertificateModel selectedCertificate)
        {
            // The dialog is created and shown through the UI dispatcher. Topmost keeps it above
            // other windows, and the certificate window is minimized while the modal ShowDialog
            // runs.
            UI.UiDispatcher.DispatcherCallback(() =>
            {
                _giftedProductView = new GiftedProductView(selectedCertificate, _viewManager, _operationService, _order)
                {
                    AllowsTransparency = true,
                    Topmost = true
                };

                MinimizeWindow?.Invoke();

                _giftedProductView.ShowDialog();

                NormalizeWindow?.Invoke();
            });

            // Serializes the list, which holds the same CertificateModel instance that was handed
            // to the dialog, so any changes made to it are stored in the order.
            WriteCertificateExternalDataToOrder();
        }

        private void WriteCertificateExternalDataToOrder()
        {
            // Fetches the order again by Id so the write targets the current copy, not the one
            // held since construction.
            _order = PluginContext.Operations.GetOrderById(_order.Id);
            // Overwrites the whole key with the full list. For example, after the last certificate
            // is removed, an empty JSON array "[]" is written, and GetCertificatesFromOrder reads
            // it back as an empty list.
            _operationService.AddOrderExternalData("CertificateData",
                JsonConvert.SerializeObject(Certificates.ToList()), order: _order, credentials: LoyaltyProvider.Credentials);
        }
    }
}
