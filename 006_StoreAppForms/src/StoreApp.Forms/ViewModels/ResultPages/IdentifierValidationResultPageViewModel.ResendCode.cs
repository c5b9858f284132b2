using System.Threading.Tasks;
using Core.FE.XAM.Prism.Extensions;
using PrinoTec.Shared.Resources;
using Resx = Core.FE.Resources;

namespace StoreApp.Forms.ViewModels.ResultPages
{
	public sealed partial class IdentifierValidationResultPageViewModel
	{
		private async Task ExecuteResendCodeCommand()
		{
			bool isResent = await Task.Run(() => _loginManager.ResendSms())
			                          .ConfigureAwait(true);

			if (isResent)
				ResetRemainingTime();
			else
				await _pageDialogService.DisplayAlertAsync(AppResources._16, Resx.AppResources.somethingWentWrong, AppResources._14, CultureManager.GetPrismFlowDirection())
				                        .ConfigureAwait(true);
		}
	}
}
