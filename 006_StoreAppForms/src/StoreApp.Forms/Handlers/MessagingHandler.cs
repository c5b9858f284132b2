/*
 * Handles push notifications the user tapped by copying the payload into a case-insensitive
 * dictionary, then either navigating, storing it, or showing it as an alert. Payloads whose
 * type_id is 3, 4, 5 or 6 go to NotificationNavigationHandler when the main page is a
 * NavigationPage rooted at MainPage. When there is no main page, or it has another shape, the
 * payload is saved under "PushNotificationData" instead. Every other payload reaches HandleAlert,
 * which shows title and body in a one-button dialog on the main thread when the "alert" entry says
 * so. Deleted notifications complete without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Managers.Abstractions.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Resources;
using Core.FE.Utilities.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Extensions;
using Core.FE.XAM.Prism.Shared.Handlers.Abstractions;
using Prism.Common;
using Prism.Events;
using Prism.Navigation;
using Prism.Navigation.Xaml;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace StoreApp.Forms.Handlers
{
    public sealed partial class MessagingHandler : IMessagingHandler
    {
        private readonly Lazy<IEventAggregator> _eventAggregator;
        private readonly Lazy<ICultureManager> _cultureManager;
        private readonly Lazy<IApplicationProvider> _applicationProvider;
        private readonly IPushNotificationFactory _pushNotificationFactory;
        private readonly INotificationsManager _notificationsManager;
        /// <summary>
        /// Lazy, so the dialog service is resolved only when a dialog is actually shown.
        /// </summary>
        private readonly Lazy<IPageDialogService> _pageDialogService;
        private readonly Lazy<IStorageManager> _storageManager;
        private readonly Lazy<IUserSettingsManager> _userSettingsManager;

        public MessagingHandler(Lazy<IEventAggregator> eventAggregator, Lazy<ICultureManager> cultureManager,
            Lazy<IApplicationProvider> applicationProvider, IPushNotificationFactory pushNotificationFactory,
            INotificationsManager notificationsManager, Lazy<IPageDialogService> pageDialogService,
            Lazy<IStorageManager> storageManager, Lazy<IUserSettingsManager> userSettingsManager)
        {
            _eventAggregator = eventAggregator;
            _cultureManager = cultureManager;
            _applicationProvider = applicationProvider;
            _pushNotificationFactory = pushNotificationFactory;
            _notificationsManager = notificationsManager;
            _pageDialogService = pageDialogService;
            _storageManager = storageManager;
            _userSettingsManager = userSettingsManager;
        }

        /// <summary>
        /// Returns the dialog task when the payload asks for an alert, otherwise an already
        /// completed task, so callers can await either case the same way.
        /// </summary>
        private Task HandleAlert(Dictionary<string, object> pushData)
        {
            // Only a string value counts; a boolean true or a number 1 stored as non-string
            // objects fails the pattern and no alert is shown.
            if (pushData.TryGetValue("alert", out var isAlertValue)
                && isAlertValue is string isAlertStringValue)
            {
                // Trimming and lowering make " TRUE " match "true"; "yes" or "2" match no case and
                // fall through to the completed task.
                switch (isAlertStringValue.Trim().ToLowerInvariant())
                {
                    case var alert
                        when alert.Equals("true", StringComparison.Ordinal)
                        || alert.Equals("1", StringComparison.Ordinal):
                        return MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            // A missing key or a null value gives a null title; the dialog is
                            // still shown with whatever text is present.
                            var title = pushData.TryGetValue("title", out var titleValue)
                                ? titleValue?.ToString()
                                : default;

                            var message = pushData.TryGetValue("body", out var bodyValue)
                                ? bodyValue?.ToString()
                                : default;

                            // The dialog has only the OK button and uses the culture manager's
                            // flow direction, so right-to-left cultures get a mirrored dialog.
                            return _pageDialogService.Value.DisplayAlertAsync(title,
                                message,
                                AppResources.ok,
                                _cultureManager.Value.GetPrismFlowDirection());
                        });
                }
            }

            return Task.CompletedTask;
        }

        public async Task HandleTappedNotification(IDictionary<string, object> pushData)
        {
            // An empty payload has nothing to route or show, so the method ends before any
            // copying.
            if (pushData == null || pushData.Count == 0)
                return;

            // The copy lets later lookups such as "Type_ID" or "ALERT" match; two original keys
            // differing only by case would collide here and make ToDictionary throw.
            var ignoreCasePushData = pushData.ToDictionary(x => x.Key,
                x => x.Value,
                StringComparer.InvariantCultureIgnoreCase);

            if (ignoreCasePushData.TryGetValue<string>("type_id", out var stringKeyValue))
            {
                // Comparison is ordinal on the exact text, so "03" or " 3" is not treated as a
                // navigation type and goes to the alert path.
                if (string.Equals(stringKeyValue, "3", StringComparison.Ordinal)
                    || string.Equals(stringKeyValue, "4", StringComparison.Ordinal)
                    || string.Equals(stringKeyValue, "5", StringComparison.Ordinal)
                    || string.Equals(stringKeyValue, "6", StringComparison.Ordinal))
                {
                    // Without a main page there is no navigation service to use, so the payload is
                    // persisted rather than dropped.
                    if (_applicationProvider.Value.MainPage == null)
                    {
                        await _storageManager.Value
                            .SetItemAsync("PushNotificationData", ignoreCasePushData, false)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        switch (_applicationProvider.Value.MainPage)
                        {
                            // Navigation needs the MainPage instance, because its navigation
                            // service is the one used below.
                            case NavigationPage { RootPage: MainPage mainPage }:
                                // HandleAction may ask the user first; navigation runs only when
                                // it returns true.
                                if (await NotificationNavigationHandler
                                    .HandleAction(ignoreCasePushData,
                                        _cultureManager.Value,
                                        _pageDialogService.Value)
                                    .ConfigureAwait(true))
                                {
                                    var navigationService = Navigation.GetNavigationService(mainPage);

                                    await NotificationNavigationHandler
                                        .Handle(ignoreCasePushData, navigationService)
                                        .ConfigureAwait(true);
                                }

                                break;

                            default:
                                // Any other main page shape also results in the payload being
                                // stored under the same key.
                                await _storageManager.Value
                                    .SetItemAsync("PushNotificationData", ignoreCasePushData, false)
                                    .ConfigureAwait(false);
                                break;
                        }
                    }
                }
                else
                {
                    // A type_id outside 3 to 6 is treated like a plain message.
                    await HandleAlert(ignoreCasePushData).ConfigureAwait(true);
                }
            }
            else
            {
                // Payloads without a type_id are treated like a plain message too.
                await HandleAlert(ignoreCasePushData).ConfigureAwait(true);
            }
        }

        public Task HandleDeletedNotification(IDictionary<string, object> pushData)
            => Task.CompletedTask;
    }
}
