/*
 * Provides the two steps used for a tapped push notification that carries a navigation type: an
 * optional confirmation dialog, then navigation to the page that type names. HandleAction decides
 * whether to go on, and Handle reads type_id and the type's own keys to build the navigation
 * parameters. Types 3 and 5 open item details by item code, type 4 opens results by section id,
 * and type 6 opens results by category. Every navigation and dialog call is marshalled onto the
 * main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoTec.Shared.Enums;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Resources;
using Core.FE.XAM.Prism.Extensions;
using EnumsNET;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace StoreApp.Forms.Handlers
{
    internal static class NotificationNavigationHandler
    {
        /// <summary>
        /// Returns the user's choice when an alert is requested, and true when none is, so callers
        /// can gate navigation on the result alone.
        /// </summary>
        internal static async Task<bool> HandleAction(Dictionary<string, object> pushData,
            ICultureManager cultureManager, IPageDialogService pageDialogService)
        {
            // Same rule as the plain alert path: the "alert" entry must be a string that reads
            // true or 1 after trimming and lowering.
            if (pushData.TryGetValue("alert", out var isAlertValue)
                && isAlertValue is string isAlertStringValue)
            {
                switch (isAlertStringValue.Trim().ToLowerInvariant())
                {
                    case var alert
                        when alert.Equals("true", StringComparison.Ordinal)
                        || alert.Equals("1", StringComparison.Ordinal):
                        return await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            var title = pushData.TryGetValue("title", out var titleValue)
                                ? titleValue?.ToString()
                                : default;

                            var message = pushData.TryGetValue("body", out var bodyValue)
                                ? bodyValue?.ToString()
                                : default;

                            // With both accept and cancel texts, Prism's DisplayAlertAsync yields
                            // true for the OK button and false for the second button, so choosing
                            // the second button cancels the navigation.
                            return pageDialogService.DisplayAlertAsync(title,
                                message,
                                AppResources.ok,
                                PrinoTec.Shared.Resources.AppResources._59,
                                cultureManager.GetPrismFlowDirection());
                        }).ConfigureAwait(false);
                }
            }

            // Without an alert request there is nothing to confirm, so navigation proceeds.
            return true;
        }

        /// <summary>
        /// When called from MessagingHandler the dictionary ignores key case, so "ItemCode" and
        /// "itemcode" both match.
        /// </summary>
        internal static async Task Handle(Dictionary<string, object> dict, INavigationService navigationService)
        {
            // A missing type_id, or an id other than 3 to 6, leads to no navigation at all.
            if (dict.TryGetValue<string>("type_id", out var stringKeyValue))
            {
                if (string.Equals(stringKeyValue, "3", StringComparison.Ordinal))
                {
                    // Without an item code the method returns without navigating rather than
                    // opening an empty details page.
                    if (dict.TryGetValue<string>("itemCode", out var itemCodeStr))
                    {
                        await MainThread
                            .InvokeOnMainThreadAsync(() =>
                                navigationService.NavigateAsync("NavigationPage/Page_ItemDetails",
                                    new NavigationParameters
                                    {
                                        {
                                            "ItemCode", itemCodeStr
                                        }
                                    })).ConfigureAwait(true);
                    }

                    // Returning here keeps the later type checks from running for an id already
                    // handled.
                    return;
                }

                if (string.Equals(stringKeyValue, "4", StringComparison.Ordinal))
                {
                    // The section id is passed on as the raw string from the payload.
                    if (dict.TryGetValue<string>("sectionId", out var sectionIdStr))
                    {
                        await MainThread
                            .InvokeOnMainThreadAsync(() =>
                                navigationService.NavigateAsync("NavigationPage/Page_Result2",
                                    new NavigationParameters
                                    {
                                        {
                                            "SectionId", sectionIdStr
                                        }
                                    })).ConfigureAwait(true);
                    }

                    return;
                }

                // Type 5 uses the same target and parameter as type 3.
                if (string.Equals(stringKeyValue, "5", StringComparison.Ordinal))
                {
                    if (dict.TryGetValue<string>("itemCode", out var itemCodeStr))
                    {
                        await MainThread
                            .InvokeOnMainThreadAsync(() =>
                                navigationService.NavigateAsync("NavigationPage/Page_ItemDetails",
                                    new NavigationParameters
                                    {
                                        {
                                            "ItemCode", itemCodeStr
                                        }
                                    })).ConfigureAwait(true);
                    }

                    return;
                }

                if (string.Equals(stringKeyValue, "6", StringComparison.Ordinal))
                {
                    // Both category keys are required; if either is missing nothing happens.
                    if (dict.TryGetValue<string>("categoryType", out var categoryTypeStr)
                        && dict.TryGetValue<string>("categoryCode", out var categoryCodeStr))
                    {
                        // SectionId is fixed at 0 as a long, and an unparsable category type falls
                        // back to CategoryType.Item, so "xyz" still opens results for items with
                        // the given code.
                        await MainThread
                            .InvokeOnMainThreadAsync(() =>
                                navigationService.NavigateAsync("NavigationPage/Page_Result2",
                                    new NavigationParameters
                                    {
                                        {
                                            "SectionId", 0L
                                        },
                                        {
                                            "CategoryType", Enums.TryParse<CategoryType>(categoryTypeStr, out var result)
                                                ? result
                                                : CategoryType.Item
                                        },
                                        {
                                            "CategoryCode", categoryCodeStr
                                        }
                                    })).ConfigureAwait(true);
                    }
                }
            }
        }
    }
}
