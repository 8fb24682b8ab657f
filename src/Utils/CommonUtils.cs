/*
 * Runs an action synchronously on the application's UI dispatcher thread.
 */
using System;
using System.Windows;

namespace GM.Utils;

internal class CommonUtils
{
	public static void UpdateUI(Action func)
	{
		Application.Current.Dispatcher.Invoke(func);
	}
}
