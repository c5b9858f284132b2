/*
 * Keeps the contact pop-up's four buttons in step with whether their view-model commands can run.
 * The constructor checks the exception handler, loads the XAML and reads the shared inactive
 * opacity. It then builds one pipeline per button that passes each can-execute value and that
 * opacity to ToggleVisibility. Each subscription is disposed with ViewBindings, and errors go to
 * the handler.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Utilities;
using Core.Utilities.Abstractions.Interfaces;
using ReactiveUI;
using Rg.Plugins.Popup.Contracts;
using StoreApp.Forms.ViewModels.PopUps;

namespace StoreApp.Forms.Views.PopUps
{
    public sealed partial class ContactUsPopUp
    {
        public ContactUsPopUp(IPopUpService popUpService, IPopupNavigation popupNavigation,
            IExceptionHandler exceptionHandler) : base(popUpService, popupNavigation)
        {
            if (exceptionHandler == null) throw new ArgumentNullException(nameof(exceptionHandler));

            InitializeComponent();

            // The cast throws if the resource is missing or is not a double; the value is read
            // once and shared by all four pipelines.
            double inactiveOpacity = (double) App.Current.Resources["InactiveOpacity"];

            // StartWith(true) sets the button's state before the view model emits,
            // DistinctUntilChanged drops repeated values, and ObserveOn moves updates to the UI
            // thread.
            this.WhenAnyObservable(x => x.ViewModel.CallUsCommand.CanExecute)
                .StartWith(true).DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canExecute => CallUsButton.ToggleVisibility(canExecute, inactiveOpacity),
                    exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            this.WhenAnyObservable(x => x.ViewModel.WhatsAppUsCommand.CanExecute)
                .StartWith(true).DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canExecute => WhatsAppUsButton.ToggleVisibility(canExecute, inactiveOpacity),
                    exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            this.WhenAnyObservable(x => x.ViewModel.MailUsCommand.CanExecute)
                .StartWith(true).DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canExecute => MailUsButton.ToggleVisibility(canExecute, inactiveOpacity),
                    exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            // Same pipeline as the three above, for the suggestion button.
            this.WhenAnyObservable(x => x.ViewModel.SuggestToUsCommand.CanExecute)
                .StartWith(true).DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canExecute => SuggestToUsButton.ToggleVisibility(canExecute, inactiveOpacity),
                    exceptionHandler.Handle)
                .DisposeWith(ViewBindings);
        }
    }
}
