namespace PrinoTec.Shared.Enums.OnlineStore
{
    public enum AddressSpecificity
    {
        Street = 0,
        FullAddress = 1,
    }
}
