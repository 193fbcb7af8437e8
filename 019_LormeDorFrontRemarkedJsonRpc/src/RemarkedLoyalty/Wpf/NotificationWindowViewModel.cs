/*
 * Holds the read-only title and message shown by the notification window, plus a close command.
 * The command expects the window itself as its parameter and closes it; any other parameter, null
 * included, is ignored.
 */
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates.ViewAbstractions;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;

    public class NotificationWindowViewModel : IBaseViewModel
    {   
        public event PropertyChangedEventHandler PropertyChanged;

        public event Action MinimizeWindow;

        public event Action NormalizeWindow;
        
        public string Title { get; }
        
        public string Message { get; }

        public ICommand CloseCommand { get; }

        public NotificationWindowViewModel(string message, string title)
        {
            this.Message = message;
            this.Title = title;
            // No can-execute predicate is given, so the command is always enabled.
            this.CloseCommand = new RelayCommand(this.CloseWindow);
           
        }
        
        private void CloseWindow(object? obj)
        {
            if (obj is not Window window) return;
            window.Close();

        }
        
    }
