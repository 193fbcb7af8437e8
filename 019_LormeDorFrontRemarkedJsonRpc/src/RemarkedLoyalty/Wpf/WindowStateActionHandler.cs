/*
 * Runs an action with a window minimized and restores it to Normal afterwards, even when the
 * action throws. Such exceptions are logged and swallowed, so callers never see them.
 */
using System;
using System.Windows;
using Resto.Front.Api;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf
{
    public static class WindowStateActionHandler
    {
        public static void WindowStateHandler(this Window window, Action action)
        {
            try
            {
                window.WindowState = WindowState.Minimized;
                action.Invoke();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[{nameof(WindowStateHandler)}] - error:\n{e}");
            }
            finally
            {
                window.WindowState = WindowState.Normal;
            }   
        }
    }
}
