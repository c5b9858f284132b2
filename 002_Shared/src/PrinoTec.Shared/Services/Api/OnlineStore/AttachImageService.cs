/*
 * Sends attachment images to the "AttachImage" endpoints. The calls that take a DTO post it as the
 * request body. The two calls that take a code, image type and index use remote GETs against their
 * own actions.
 */
using System.Threading.Tasks;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Enums;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;

namespace PrinoTec.Shared.Services.Api.OnlineStore
{
	public class AttachImageService:BaseService, IAttachImageService
	{
		public AttachImageService(IDataService dataService) : base(dataService, "AttachImage")
		{
		}

		/// <summary>
		/// Although named Get, this is issued as a POST with the whole DTO as its body.
		/// </summary>
		public Task<AttachmentImageDto> GetImage(AttachmentImageDto image)
		{
			return DataService.Post<AttachmentImageDto>(BaseServiceName, "Get", image);
		}

		public Task<string[]> SaveImage(AttachmentImageDto image)
		{
			return DataService.Post<string[]>(BaseServiceName, "Save", image);
		}

		/// <summary>
		/// All images go in a single request.
		/// </summary>
		public Task<string[]> SaveImages(AttachmentImageDto[] images)
		{
			return DataService.Post<string[]>(BaseServiceName, "SaveList", images);
		}

		public Task<bool> DeleteImage(AttachmentImageDto image)
		{
			return DataService.Post<bool>(BaseServiceName, "SaveList", image);
		}

		/// <summary>
		/// The property names of the anonymous object (code, imageType and imageIndex) become the
		/// parameter names sent with the request.
		/// </summary>
		public Task<bool> SaveQualaTorImage(string code, Enums.ImageType imageType, int imageIndex)
		{
			return DataService.Get<bool>(BaseServiceName, "MibemexSaveImage", new
			{
				code,
				imageType,
				imageIndex
			},source:DataSource.Remote);
		}

		public Task<bool> DeleteQualaTorImage(string code, Enums.ImageType imageType, int imageIndex, bool isImgDef)
		{
			return DataService.Get<bool>(BaseServiceName, "DeleteMibemexImage", new
			{
				code,
				imageType,
				imageIndex,
				isImgDef
			}, source: DataSource.Remote);
		}
	}
}
