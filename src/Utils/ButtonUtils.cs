using System.Threading.Tasks;
using System.Windows.Controls.Primitives;

using MaterialDesignThemes.Wpf;

namespace GM.Utils;

internal class ButtonUtils
{
	/// <summary>
	/// Shows the indeterminate progress indicator and, unless ignoreEnabled is set, disables the
	/// button until callback completes, then returns its result. Both are restored even when
	/// callback faults.
	/// </summary>
	public static async Task<string> Wait<T>(T button, Task<string> callback,
		bool ignoreEnabled = false) where T : ButtonBase
	{
		// 进度条开启
		ButtonProgressAssist.SetIsIndeterminate(button, true);
		ButtonProgressAssist.SetIsIndicatorVisible(button, true);
		// 如未忽略，则禁用对应按钮
		if (!ignoreEnabled)
			button.IsEnabled = false;

		try
		{
			return await callback;
		}
		finally
		{
			// 进度条关闭
			ButtonProgressAssist.SetIsIndeterminate(button, false);
			ButtonProgressAssist.SetIsIndicatorVisible(button, false);
			// 取消对应按钮禁用
			if (!ignoreEnabled)
				button.IsEnabled = true;
		}
	}
}
