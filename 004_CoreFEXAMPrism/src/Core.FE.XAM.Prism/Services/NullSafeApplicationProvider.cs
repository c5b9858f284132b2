/*
 * Application provider whose MainPage reads as null and ignores writes while Xamarin.Forms has no
 * Application.Current, instead of dereferencing a missing application.
 */
using System.Diagnostics.CodeAnalysis;
using Prism.Common;
using Xamarin.Forms;
using XamFormsApplication = Xamarin.Forms.Application;
using XamFormsPage = Xamarin.Forms.Page;

namespace Core.FE.XAM.Prism.Services
{
    public sealed class NullSafeApplicationProvider : IApplicationProvider
    {
        public XamFormsPage MainPage
        {
            [return: MaybeNull] get => XamFormsApplication.Current?.MainPage;
            [param: AllowNull] set
            {
                if(!(XamFormsApplication.Current is null))
                {
                    XamFormsApplication.Current.MainPage = value;
                }
            }
        }
    }
}
