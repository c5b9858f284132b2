using System;

namespace PrinoTec.Shared.Enums.OnlineStore
{
    [Flags]
    public enum UserType
    {
        None = 0,
        
        /// <summary>
        /// Normal (e.g. common as opposite to commercial user).
        /// </summary>       
        Normal = 1,

        /// <summary>
        /// Commercial (e.g. wholesale users).
        /// </summary>       
        Commercial = 2,
        /// <summary>
        /// Both flags set; HasFlag(Normal) and HasFlag(Commercial) are both true for it.
        /// </summary>
        CommercialAndConsumer = Normal | Commercial,
    }
}
