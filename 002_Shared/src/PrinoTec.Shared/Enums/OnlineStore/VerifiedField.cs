/*
 * Flags for the contact fields that are verified; EmailAndPhoneNumber sets both bits, giving 3.
 */
using System;

namespace PrinoTec.Shared.Enums.OnlineStore
{
    [Flags]
    public enum VerifiedField
    {
        None = 0,
        Phone = 1,
        Email = 2,
        EmailAndPhoneNumber = Phone | Email,
    }
}
