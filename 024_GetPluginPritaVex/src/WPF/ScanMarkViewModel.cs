/*
 * Builds a scanned mark from keystrokes until a carriage return arrives, then accepts the mark
 * only if it is exactly 150 characters long. Mark and MarkInfo show the result through
 * property-change notifications. CloseWindowCommand saves a valid mark through
 * CsvFileCreator.AddRecord and then closes the window passed as its parameter.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Get.Plugin.PritaVex.WPF
{
    public class ScanMarkViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// An exact length, not a maximum: a scan of 149 or 151 characters is rejected.
        /// </summary>
        private const int ScanMarkBarCodeLength = 150;

        private string _mark;
        private string _markInfo;
        
        public string Mark
        {
            get => _mark;
            set
            {
                _mark = value;
                OnPropertyChanged();
            }
        }
        
        public string MarkInfo
        {
            get => _markInfo;
            set
            {
                _markInfo = value;
                OnPropertyChanged();
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public ICommand CloseWindowCommand { get; }
        
        private string _scanMark = string.Empty;
        
        private bool _isScanMarkValid;
        
        /// <summary>
        /// Becomes false after a carriage return, so the next character starts a new buffer instead
        /// of appending.
        /// </summary>
        private bool _isScanMarkEmpty = true;

        public ScanMarkViewModel()
        {
            CloseWindowCommand = new RelayCommand(CloseWindow);
            EnableScanning();
        }

        private void EnableScanning()
        {
            MarkInfo = "Ожидание сканирования марки";
            Mark = string.Empty;
        }

        private void DisableScanning()
        {
            // When the mark is rejected, the raw text read is shown after the retry message so the
            // user can see what was captured.
            if (_scanMark.Length == ScanMarkBarCodeLength)
            {
                _isScanMarkValid = true;
                MarkInfo = "Марка успешно просканирована\rДля сохранения марки нажмите на кнопку “ок“";
                Mark = _scanMark;
            }
            else
            {
                _isScanMarkValid = false;
                Mark = "";
                MarkInfo = "Не удалось считать марку";
                Mark = $"Повторите сканирование или возьмите другую бутылку\r{_scanMark}";
            }
        }

        /// <summary>
        /// For the keys A, B and Enter, the buffer becomes "AB", and Enter judges it and sets the
        /// flag. A following C then clears the buffer and starts it again as "C".
        /// </summary>
        public void HandleKeyPress(string text)
        {
            if (text == "\r")
            {
                DisableScanning();
                _isScanMarkEmpty = false;
                return;
            }
            
            if(!_isScanMarkEmpty)
            {
                _scanMark = string.Empty;
                _isScanMarkEmpty = true;
                _isScanMarkValid = false;
            }
            
            _scanMark += text;
        }
        
        private void CloseWindow(object obj)
        {
            // The buffer still holds the last completed scan, because it is cleared only when the
            // next character arrives.
            if (_isScanMarkValid)
                CsvFileCreator.AddRecord(_scanMark);
            
            // ReSharper disable once UsePatternMatching
            var window = obj as Window;
            
            // If the parameter is not a Window, the mark may still be saved but no window is
            // closed.
            window?.Close();
        }
    }
}
