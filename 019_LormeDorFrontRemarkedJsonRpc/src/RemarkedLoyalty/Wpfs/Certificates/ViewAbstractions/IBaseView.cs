/*
 * Pairs a window view with its view model. The view model raises the minimize and normalize events
 * along with property change notifications, and the view reacts through its matching methods.
 */
using System;
using System.ComponentModel;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates.ViewAbstractions
{
    internal interface IBaseView
    {
        void OnMinimizeWindow();
        void OnNormalizeWindow();
    }

    internal interface IBaseViewModel : INotifyPropertyChanged
    {
        event Action MinimizeWindow;
        event Action NormalizeWindow;
    }
}
