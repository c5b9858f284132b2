/*
 * Holds one shared string constant, CmClient, used as a fixed key.
 */
namespace PrinoTec.Shared.Constants
{
    public static class Keys
    {
        public const string CmClient = "cm-client";
    }
}
