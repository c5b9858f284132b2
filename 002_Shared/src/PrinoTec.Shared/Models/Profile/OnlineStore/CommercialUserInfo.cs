/*
 * Adds a display name to the base user account fields.
 */
namespace PrinoTec.Shared.Models.Profile.OnlineStore
{
  public sealed class CommercialUserInfo : BaseUserInfo
  {
    public string Name
    {
      set; get;
    }
  }
}
