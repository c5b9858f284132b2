/*
 * Declares image attachment calls that take AttachmentImageDto objects, singly or in arrays, plus
 * a save and a delete by code, ImageType and index. Save calls return a nullable string array,
 * while deletes and code-based saves return a bool.
 */
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Models.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    public interface IAttachImageService
    {
        Task<AttachmentImageDto> GetImage(AttachmentImageDto image);
        Task<string[]?> SaveImage(AttachmentImageDto image);
        Task<string[]?> SaveImages(AttachmentImageDto[] images);
        Task<bool> DeleteImage(AttachmentImageDto image);
        Task<bool> SaveQualaTorImage(string code, ImageType imageType, int imageIndex);
        Task<bool> DeleteQualaTorImage(string code, ImageType imageType, int imageIndex, bool isImgDef);
    }
}
