/*
 * Gives access to the log file kept by GlobalExceptionHandler and to the remote "LogError"
 * endpoint. Getting the path and deleting the file make no request, while SaveLog posts the log
 * text with the app version.
 */
using System;
using System.Threading.Tasks;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.ExceptionHandler;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces;

namespace PrinoTec.Shared.Services.Api
{
	public sealed class LogErrorService : BaseService, ILogErrorService
	{
		public LogErrorService(IDataService dataService) : base(dataService, "LogError")
		{
		}

		public Task<string> GetLogFilePath()
		{
			// The path is read once, and the task is already complete when returned.
			return Task.FromResult(GlobalExceptionHandler.LogFilePath);
		}

		public Task DeleteLogFile()
		{
			// Task.Run moves the file deletion off the calling thread.
			return Task.Run(GlobalExceptionHandler.DeleteLogFile);
		}

		public async Task SaveLog(string logText, string appVersion)
		{
			await DataService.Post<object>(BaseServiceName, nameof(SaveLog), new
			{
				TextLog = logText,
				AppVersion = appVersion
			}).ConfigureAwait(false);
		}
	}
}
