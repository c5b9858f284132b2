namespace PrinoTec.Shared.Enums
{
    /// <summary>
    /// Members are numbered from 1, so the default value 0 names no payment type. Each down-payment
    /// kind directly follows its full-payment kind.
    /// </summary>
    public enum PaymentType
    {
        /// <summary>
        /// نقداً عند التسليم
        /// </summary>
        Cash = 1,

        /// <summary>
        /// مقدم نقدي
        /// </summary>
        CashDownPayment = 2,

        /// <summary>
        /// بطاقة الائتمان
        /// </summary>
        CreditCard = 3,

        /// <summary>
        /// مقدم بطاقة الائتمان
        /// </summary>
        CreditCardDownPayment = 4,

        /// <summary>
        /// حساب ذمم الفواتير
        /// </summary>
        Credit = 5,

        /// <summary>
        /// شيك بنكي
        /// </summary>
        Cheque = 6,

        /// <summary>
        /// حوالة مصرفيه
        /// </summary>
        Draft = 7,
    }
}
