/*
 * Exposes an instance method that forwards to the static Helpers.XCT.Init.
 */
using System.Runtime.CompilerServices;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Helpers.XCT.Init();
        }
    }
}
