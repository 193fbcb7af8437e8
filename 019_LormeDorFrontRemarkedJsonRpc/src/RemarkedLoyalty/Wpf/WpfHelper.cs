/*
 * Runs an action while the window is minimized, logs any exception, and always restores the window
 * to Normal afterwards.
 */
using Resto.Front.Api;
using System;
using System.Windows;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf
{
	public static class WpfHelper
	{
		public static void WindowStateHandler(this Window window, Action action)
		{
			try
			{
				window.WindowState = WindowState.Minimized;
				action();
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
