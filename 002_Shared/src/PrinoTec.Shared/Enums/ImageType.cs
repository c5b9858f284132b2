/*
 * Image owner kinds, passed with a code and an index to the image save and delete calls.
 */
namespace PrinoTec.Shared.Enums
{
    public enum ImageType
    {
        Item = 1,
        Group = 2,
        Model = 3,
        Source = 4,
        Department = 5,
        Banner = 6,
    }
}
