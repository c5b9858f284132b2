namespace PrinoTec.Shared.Enums.OnlineStore
{
    /// <summary>
    /// Generic is 0, so a default value reads as Generic; the numbers are not ordered by kind.
    /// </summary>
    public enum CommercialCustomerType
    {
        /// <summary>
        /// Generic Commercial Customer (e.g. can be a Company, Shop, Restaurant, and ..etc...).
        /// </summary>       
        Generic = 0,
        /// <summary>
        /// Shop Customer.
        /// </summary>       
        Shop = 1,
        /// <summary>
        /// Shop or Company Customer (e.g. generic commercial user).
        /// </summary>       
        ShopOrCompany = 2,
        /// <summary>
        /// Restaurant Customer.
        /// </summary>     
        Restaurant = 3,
        RealEstate = 4,
        Corporate = 5,
        Business = 6,
        Consumer = 7,
    }
}
