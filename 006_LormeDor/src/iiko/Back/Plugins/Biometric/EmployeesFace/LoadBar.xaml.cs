/*
 * Code-behind for a loading indicator: it sets the localized label text, plays Loading.gif from
 * Plugins\EmployeesFace under the current working directory, and on each MediaEnded seeks to 1 ms
 * and plays again so the animation loops.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LormeDor.iiko.Back.Plugins.Biometric.EmployeesFace
{
    public partial class LoadBar
    {
        public bool IsOncePlay = false;
        public LoadBar()
        {
            InitializeComponent();
            LoadText.Content = Properties.Resources.LoadTxt;
            mediaElement.Source = new Uri(System.Environment.CurrentDirectory + "\\Plugins\\EmployeesFace\\Loading.gif", UriKind.Absolute);
        }
        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaElement.Position = TimeSpan.FromMilliseconds(1);
            mediaElement.Play();
        }
    }
}
